/*
 * Presents a string setting as an on/off switch: any value other than "0" turns the switch on, and
 * toggling the switch writes "1" or "0" back through the base class, which raises ValueChanged.
 * The optional caption string supplies the on and off texts that MeaningOfValue later returns for
 * display. Setting Value from code stores the string first and then moves the switch to match.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace ItemSetCtrlLibrary
{
    /// <summary>
    /// boolean型控件
    /// </summary>
    public class BoolValueSetCtrl : ItemSetCtrl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="val">实际值</param>
        /// <param name="dft">默认值</param>
        public BoolValueSetCtrl(string val, string dft)
            :base(val,dft)
        {
            // The switch's initial state is set before its handler is attached, so setup does not
            // rewrite the stored value; a value such as "5" stays "5" until the switch is toggled.
            InitializeComponent();

            //依实际值设定开关按钮状态
            this.RadioButton_Value.Value = this.Value != "0"; ;

            //值发生改变时的处理
            this.RadioButton_Value.ValueChanged += new EventHandler(RadioButton_Value_ValueChanged);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="val">实际值</param>
        /// <param name="dft">默认值</param>
        /// <param name="showtext">数据含义显示文言 "1:xxx|0:xxx"</param>
        public BoolValueSetCtrl(string val, string dft,string showtext)
            :base(val,dft)
        {
            InitializeComponent();

            //依实际值设定开关按钮状态并设定表示文言
            this.RadioButton_Value.Value = this.Value != "0"; ;
            // The captions come as two parts split on '|', each with a two-character prefix that
            // Substring(2) drops; for "1:Open|0:Close" the on text is "Open" and the off text is
            // "Close". Any other part count leaves the switch's own texts.
            string[] arr = showtext.Split('|');
            if (arr.Length == 2)
            {
                this.RadioButton_Value.OnText = arr[0].Substring(2);
                this.RadioButton_Value.OffText = arr[1].Substring(2);
            }
            //值发生改变时的处理
            this.RadioButton_Value.ValueChanged += new EventHandler(RadioButton_Value_ValueChanged);
        }
        #region 属性
        /// <summary>
        /// 值
        /// </summary>
        public sealed override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                // The string is stored before the switch moves; if the switch then raises
                // ValueChanged, its handler rewrites the stored value as "1" or "0".
                this.RadioButton_Value.Value = value != "0";
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 实际值的的含义
        /// </summary>
        /// <param name="value">实际值</param>
        /// <returns></returns>
        public override string MeaningOfValue(string value)
        {
            // 将实际值转化为显示值
            if (value == "0")
                return this.RadioButton_Value.OffText;
            else
                return this.RadioButton_Value.OnText;
        }
        /// <summary>
        /// 设定值转换成实际值
        /// </summary>
        /// <param name="value">设定值</param>
        /// <returns></returns>
        public override string ActualValue(string value)
        {
            // Values pass through unchanged; only MeaningOfValue maps them to the switch captions,
            // with "0" showing the off text and anything else the on text.
            return value;
        }

        /// <summary>
        /// button值Tip消息设定（鼠标移动到控件上是的提示）
        /// </summary>
        public override string ValueTipMsg
        {
            set 
            {
                SetValueTipMsg(this.RadioButton_Value, value);
            }
        }
        #endregion

        #region 事件处理

        /// <summary>
        /// RadioButton1值发生改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton1_Value_CheckedChanged(object sender, EventArgs e)
        {
            base.Value = this.RadioButton1_Value.Checked?"1":"0";  
        }

        /// <summary>
        /// RadioButton值发生改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Value_ValueChanged(object sender, EventArgs e)
        {
            // Writes to base.Value rather than the overridden Value, so the switch is not set
            // again from inside its own change event; the base setter raises ValueChanged only
            // when the string actually changes.
            base.Value = this.RadioButton_Value.Value ? "1" : "0";
        }
        #endregion

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RadioButton RadioButton1_Value;
        private System.Windows.Forms.RadioButton RadioButton0_Value;
        private DevComponents.DotNetBar.Controls.SwitchButton RadioButton_Value;

        /// <summary>
        /// 清理所有正在使用的资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoolValueSetCtrl));
            this.RadioButton1_Value = new System.Windows.Forms.RadioButton();
            this.RadioButton0_Value = new System.Windows.Forms.RadioButton();
            this.RadioButton_Value = new DevComponents.DotNetBar.Controls.SwitchButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            // 
            // Label_ItemText
            // 
            resources.ApplyResources(this.Label_ItemText, "Label_ItemText");
            this.Label_ItemText.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // RadioButton1_Value
            // 
            resources.ApplyResources(this.RadioButton1_Value, "RadioButton1_Value");
            this.RadioButton1_Value.Name = "RadioButton1_Value";
            this.RadioButton1_Value.TabStop = true;
            this.RadioButton1_Value.UseVisualStyleBackColor = true;
            // 
            // RadioButton0_Value
            // 
            resources.ApplyResources(this.RadioButton0_Value, "RadioButton0_Value");
            this.RadioButton0_Value.Name = "RadioButton0_Value";
            this.RadioButton0_Value.TabStop = true;
            this.RadioButton0_Value.UseVisualStyleBackColor = true;
            // 
            // RadioButton_Value
            // 
            resources.ApplyResources(this.RadioButton_Value, "RadioButton_Value");
            this.RadioButton_Value.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.RadioButton_Value.Name = "RadioButton_Value";
            this.RadioButton_Value.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            // 
            // BoolValueSetCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.RadioButton_Value);
            this.Controls.Add(this.RadioButton0_Value);
            this.Controls.Add(this.RadioButton1_Value);
            this.Name = "BoolValueSetCtrl";
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.RadioButton1_Value, 0);
            this.Controls.SetChildIndex(this.RadioButton0_Value, 0);
            this.Controls.SetChildIndex(this.RadioButton_Value, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
