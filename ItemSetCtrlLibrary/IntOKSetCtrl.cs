/*
 * A settings row for an integer within a range, edited in a spinner and committed with the 确认
 * button. The constructor parses min, max and the current value and shows the range and unit next
 * to the spinner. Setting Value from code updates both the stored string and the spinner, but the
 * spinner's number reaches the stored value only when the button is clicked. MeaningOfValue
 * appends the unit text.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.Editors;

namespace ItemSetCtrlLibrary
{
    public class IntOKSetCtrl : ItemSetCtrl
    {
        private System.ComponentModel.IContainer components;
        private IntegerInput NumUpDown_Value;
        private LabelX Label_Range;
        private LabelX lab_unit;
        private ButtonX button1;

        public IntOKSetCtrl()
        {
            InitializeComponent();
        }

        public IntOKSetCtrl(string val, string dft, string min, string max, string unit) : base(val, dft)
        {
            InitializeComponent();
            // If min, max or the current value is not an integer string, Convert.ToInt32 throws
            // FormatException.
            NumUpDown_Value.MinValue = Convert.ToInt32(min);
            NumUpDown_Value.MaxValue = Convert.ToInt32(max);
            NumUpDown_Value.Value = Convert.ToInt32(Value);
            // For example, min "0" and max "100" give "(0-100)", replacing the designer's
            // placeholder text.
            Label_Range.Text = $"({min}-{max})";
            lab_unit.Text = unit;
        }

        /// <summary>
        /// 获取最小值
        /// </summary>
        public string MinValue => NumUpDown_Value.MinValue.ToString();

        /// <summary>
        /// 获取最大值
        /// </summary>
        public string MaxValue => NumUpDown_Value.MaxValue.ToString();

        /// <summary>
        /// 获取或设定当前参数的值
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
                // A non-integer string is stored in the base before Convert.ToInt32 throws, so the
                // spinner keeps its old number.
                NumUpDown_Value.Value = Convert.ToInt32(value);
            }
        }

        public override string ValueTipMsg
        {
            set { SetValueTipMsg(NumUpDown_Value, value); }
        }

        public override string ActualValue(string value)
        {
            return value;
        }

        public override string MeaningOfValue(string value)
        {
            // For example, "5" with unit "ms" gives "5ms". The parameterless constructor leaves
            // the unit as two spaces, so "5" gives "5  ".
            return value + lab_unit.Text;
        }

        private void NumUpDown_Value_ValueChanged(object sender, EventArgs e)
        {
            base.Value = NumUpDown_Value.Value.ToString();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Commits the spinner's integer as a string, e.g. 42 becomes "42".
            base.Value = NumUpDown_Value.Value.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.NumUpDown_Value = new IntegerInput();
            this.Label_Range = new LabelX();
            this.lab_unit = new LabelX();
            this.button1 = new ButtonX();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NumUpDown_Value)).BeginInit();
            this.SuspendLayout();
            // 
            // Label_ItemText
            // 
            this.Label_ItemText.BackgroundStyle.CornerType = eCornerType.Square;
            this.Label_ItemText.Size = new System.Drawing.Size(44, 18);
            // 
            // NumUpDown_Value
            // 
            this.NumUpDown_Value.BackgroundStyle.Class = "DateTimeInputBackground";
            this.NumUpDown_Value.BackgroundStyle.CornerType = eCornerType.Square;
            this.NumUpDown_Value.ButtonFreeText.Shortcut = eShortcut.F2;
            this.NumUpDown_Value.Location = new System.Drawing.Point(81, 19);
            this.NumUpDown_Value.Margin = new Padding(2);
            this.NumUpDown_Value.Name = "NumUpDown_Value";
            this.NumUpDown_Value.ShowUpDown = true;
            this.NumUpDown_Value.Size = new System.Drawing.Size(77, 21);
            this.NumUpDown_Value.TabIndex = 5;
            // 
            // Label_Range
            // 
            this.Label_Range.AutoSize = true;
            this.Label_Range.BackgroundStyle.CornerType = eCornerType.Square;
            this.Label_Range.Location = new System.Drawing.Point(2, 22);
            this.Label_Range.Margin = new Padding(2);
            this.Label_Range.Name = "Label_Range";
            this.Label_Range.Size = new System.Drawing.Size(50, 16);
            this.Label_Range.TabIndex = 6;
            this.Label_Range.Text = "(0-100)";
            // 
            // lab_unit
            // 
            this.lab_unit.AutoSize = true;
            this.lab_unit.BackgroundStyle.CornerType = eCornerType.Square;
            this.lab_unit.Location = new System.Drawing.Point(164, 22);
            this.lab_unit.Margin = new Padding(2);
            this.lab_unit.Name = "lab_unit";
            this.lab_unit.Size = new System.Drawing.Size(25, 16);
            this.lab_unit.TabIndex = 7;
            this.lab_unit.Text = "  ";
            // 
            // button1
            // 
            this.button1.AccessibleRole = AccessibleRole.PushButton;
            this.button1.ColorTable = eButtonColor.OrangeWithBackground;
            this.button1.Location = new System.Drawing.Point(203, 20);
            this.button1.Margin = new Padding(2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(48, 18);
            this.button1.Style = eDotNetBarStyle.StyleManagerControlled;
            this.button1.TabIndex = 8;
            this.button1.Text = "确认";
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // IntOKSetCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lab_unit);
            this.Controls.Add(this.Label_Range);
            this.Controls.Add(this.NumUpDown_Value);
            this.Name = "IntOKSetCtrl";
            this.Size = new System.Drawing.Size(393, 40);
            this.Controls.SetChildIndex(this.NumUpDown_Value, 0);
            this.Controls.SetChildIndex(this.Label_Range, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.lab_unit, 0);
            this.Controls.SetChildIndex(this.button1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NumUpDown_Value)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
