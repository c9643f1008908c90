/*
 * Edits a bounded integer setting with a numeric up/down box and a "(min-max)" label. It works
 * like the integer control but has no unit, so value conversion and display use the base class
 * identity mappings. The stored string lives in the base class: the box's ValueChanged handler
 * writes its number back as text, and setting Value from code stores the string and then moves the
 * box.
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
    /// 范围值控件
    /// </summary>
    public class RangeValueSetCtrl : ItemSetCtrl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="val">实际值</param>
        /// <param name="dft">默认值</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public RangeValueSetCtrl(string val, string dft,string min,string max)
            :base(val,dft)
        {
            // min, max and the current value go through Convert.ToInt32, so they must be integer
            // strings. The handler is attached after the box is loaded, so setup does not write
            // back to the stored value.
            InitializeComponent();

            //数值输入框初始化
            this.NumUpDown_Value.MinValue = Convert.ToInt32(min);
            this.NumUpDown_Value.MaxValue = Convert.ToInt32(max);
            this.NumUpDown_Value.Value = Convert.ToInt32(this.Value);
            // Replaces the designer's placeholder range; min "-10" and max "10" give "(-10-10)".
            this.Label_Range.Text = string.Format("({0}-{1})", min, max);

            //值发生改变时的处理
            this.NumUpDown_Value.ValueChanged +=new EventHandler(NumUpDown_Value_ValueChanged);
        }
        #region 属性
        /// <summary>
        /// 取值范围最小值
        /// </summary>
        public string MinValue
        {
            // Reports the box's bound as text, which may differ in form from the min string passed
            // in.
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
                // The string is stored before the box moves; if the box then raises ValueChanged,
                // the handler writes the box's own text back, so "007" would be stored as "7".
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
    
        #region 事件处理

        /// <summary>
        /// 处理值发生改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumUpDown_Value_ValueChanged(object sender, EventArgs e)
        {
            // Writes through base.Value so the box is not reassigned from within its own event;
            // the base setter raises ValueChanged only on a real change.
            base.Value = this.NumUpDown_Value.Value.ToString();
        }
        #endregion

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components = null;
        private DevComponents.Editors.IntegerInput NumUpDown_Value;
        private DevComponents.DotNetBar.LabelX Label_Range;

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
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NumUpDown_Value)).BeginInit();
            this.SuspendLayout();
            // 
            // Label_ItemText
            // 
            this.Label_ItemText.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.Label_ItemText.Margin = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.Label_ItemText.Size = new System.Drawing.Size(44, 18);
            // 
            // NumUpDown_Value
            // 
            this.NumUpDown_Value.BackgroundStyle.Class = "DateTimeInputBackground";
            this.NumUpDown_Value.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.NumUpDown_Value.ButtonFreeText.Shortcut = DevComponents.DotNetBar.eShortcut.F2;
            this.NumUpDown_Value.Location = new System.Drawing.Point(3, 16);
            this.NumUpDown_Value.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.NumUpDown_Value.Name = "NumUpDown_Value";
            this.NumUpDown_Value.ShowUpDown = true;
            this.NumUpDown_Value.Size = new System.Drawing.Size(77, 21);
            this.NumUpDown_Value.TabIndex = 3;
            // 
            // Label_Range
            // 
            this.Label_Range.AutoSize = true;
            this.Label_Range.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.Label_Range.Location = new System.Drawing.Point(86, 18);
            this.Label_Range.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Label_Range.Name = "Label_Range";
            this.Label_Range.Size = new System.Drawing.Size(155, 16);
            this.Label_Range.TabIndex = 4;
            this.Label_Range.Text = "(-2147483647-2147483647)";
            // 
            // RangeValueSetCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Label_Range);
            this.Controls.Add(this.NumUpDown_Value);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "RangeValueSetCtrl";
            this.Size = new System.Drawing.Size(360, 40);
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.NumUpDown_Value, 0);
            this.Controls.SetChildIndex(this.Label_Range, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NumUpDown_Value)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
