/*
 * Edits a bounded integer setting with a numeric up/down box, a "(min-max)" range label and a unit
 * label. The stored value stays a string in the base class: the box's ValueChanged handler writes
 * its number back as text, and setting Value from code updates the string and then the box.
 * MeaningOfValue appends the unit for display.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.Editors;
using DevComponents.DotNetBar;

namespace ItemSetCtrlLibrary
{
    /// <summary>
    /// 整数型控件
    /// </summary>
    public class IntSetCtrl : ItemSetCtrl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="val">实际值</param>
        /// <param name="dft">默认值</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="unit">单位</param>
        public IntSetCtrl(string val, string dft, string min, string max, string unit)
            :base(val, dft)
        {
            // min, max and the initial value are converted with Convert.ToInt32, so they must be
            // integer strings. The bounds are set before the value, and the change handler is
            // attached last, so loading the initial number does not write back to the stored
            // value.
            InitializeComponent();

            //数值输入框初始化
            this.NumUpDown_Value.MinValue = Convert.ToInt32(min);
            this.NumUpDown_Value.MaxValue = Convert.ToInt32(max);
            this.NumUpDown_Value.Value = Convert.ToInt32(this.Value);            
            
            //取值范围设定标签初始化
            this.Label_Range.Text = string.Format("({0}-{1})", min, max);

            //单位设定标签初始化
            this.lab_unit.Text = unit;

            //值发生改变时的处理
            this.NumUpDown_Value.ValueChanged +=new EventHandler(NumUpDown_Value_ValueChanged);
        }
        #region 属性
        /// <summary>
        /// 取值范围最小值
        /// </summary>
        public string MinValue
        {
            // Reads the live bound from the box, so it returns the box's formatting of the number
            // rather than the original min string.
            get { return this.NumUpDown_Value.MinValue.ToString(); }
        }

        /// <summary>
        /// 取值范围最大值
        /// </summary>
        public string MaxValue
        {
            get { return this.NumUpDown_Value.MaxValue.ToString(); }
        }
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
                // The value must be an integer string, since it is passed to Convert.ToInt32 after
                // being stored in the base class.
                this.NumUpDown_Value.Value = Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// NumUpDown值Tip消息设定（鼠标移动到控件上是的提示）
        /// </summary>
        public override string ValueTipMsg
        {
            set 
            {
                SetValueTipMsg(this.NumUpDown_Value, value);
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 实际值的输出
        /// </summary>
        /// <param name="value">实际值</param>
        /// <returns></returns>
        public override string ActualValue(string value)
        {
            return value;
        }
        /// <summary>
        /// 设定值的含义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override string MeaningOfValue(string value)
        {
            // Appends the unit label text directly: value "30" with unit "ms" gives "30ms". The
            // designer's default unit text is two spaces.
            return value + this.lab_unit.Text;
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// 处理值发生改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumUpDown_Value_ValueChanged(object sender, EventArgs e)
        {
            // Uses base.Value so the override does not push the number back into the box that
            // raised the event; stepping to 42 stores "42" and raises ValueChanged.
            base.Value = this.NumUpDown_Value.Value.ToString();
        }
        #endregion

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components = null;
        private DevComponents.Editors.IntegerInput NumUpDown_Value;
        private DevComponents.DotNetBar.LabelX Label_Range;
        private DevComponents.DotNetBar.LabelX lab_unit;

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
            this.NumUpDown_Value = new DevComponents.Editors.IntegerInput();
            this.Label_Range = new DevComponents.DotNetBar.LabelX();
            this.lab_unit = new DevComponents.DotNetBar.LabelX();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NumUpDown_Value)).BeginInit();
            this.SuspendLayout();
            // 
            // Label_ItemText
            // 
            this.Label_ItemText.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.Label_ItemText.Size = new System.Drawing.Size(44, 18);
            // 
            // NumUpDown_Value
            // 
            this.NumUpDown_Value.BackgroundStyle.Class = "DateTimeInputBackground";
            this.NumUpDown_Value.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.NumUpDown_Value.ButtonFreeText.Shortcut = DevComponents.DotNetBar.eShortcut.F2;
            this.NumUpDown_Value.Location = new System.Drawing.Point(89, 18);
            this.NumUpDown_Value.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.NumUpDown_Value.Name = "NumUpDown_Value";
            this.NumUpDown_Value.ShowUpDown = true;
            this.NumUpDown_Value.Size = new System.Drawing.Size(77, 21);
            this.NumUpDown_Value.TabIndex = 4;
            // 
            // Label_Range
            // 
            this.Label_Range.AutoSize = true;
            this.Label_Range.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.Label_Range.Location = new System.Drawing.Point(3, 21);
            this.Label_Range.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Label_Range.Name = "Label_Range";
            this.Label_Range.Size = new System.Drawing.Size(50, 16);
            this.Label_Range.TabIndex = 5;
            this.Label_Range.Text = "(0-100)";
            // 
            // lab_unit
            // 
            this.lab_unit.AutoSize = true;
            this.lab_unit.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lab_unit.Location = new System.Drawing.Point(171, 21);
            this.lab_unit.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.lab_unit.Name = "lab_unit";
            this.lab_unit.Size = new System.Drawing.Size(25, 16);
            this.lab_unit.TabIndex = 6;
            this.lab_unit.Text = "  ";
            // 
            // IntSetCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lab_unit);
            this.Controls.Add(this.Label_Range);
            this.Controls.Add(this.NumUpDown_Value);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "IntSetCtrl";
            this.Size = new System.Drawing.Size(393, 40);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.NumUpDown_Value, 0);
            this.Controls.SetChildIndex(this.Label_Range, 0);
            this.Controls.SetChildIndex(this.lab_unit, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NumUpDown_Value)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
