/*
 * Edits a free-text value with a text box and a confirm button on top of ItemSetCtrl. Each edit
 * trims the text and matches it against RegexString; a failed match disables the button and shows
 * RegexTips through the ErrorProvider. Clicking the button stores the trimmed text in Value, whose
 * setter writes it back to the text box so the two stay in step.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevComponents.DotNetBar;


namespace ItemSetCtrlLibrary
{
    public sealed class BlockValueSetCtrl : ItemSetCtrl
    {
        private System.ComponentModel.IContainer components;
        private TextBox textBox1;
        private ButtonX button1;
        /// <summary>
        /// Shows RegexTips beside the text box; it is created inside the components container, so
        /// Dispose releases it along with that container.
        /// </summary>
        private ErrorProvider errorProvider1;

        #region for tips
        /// <summary>
        /// 正则表达式
        /// </summary>
        public string RegexString { get; set; } = string.Empty;

        /// <summary>
        /// 不符合正则表达式提示信息
        /// </summary>
        public string RegexTips { get; set; } = string.Empty;

        #endregion

        public BlockValueSetCtrl(string val, string dft) : base(val, dft)
        {
            InitializeComponent();
            // The text is filled before the TextChanged handler is attached, so the initial value
            // is not checked against RegexString and the button stays enabled.
            textBox1.Text = Value;
            textBox1.TextChanged += TextBox1_TextChanged;
        }

        public override string Value
        {
            get { return base.Value; }
            set
            {
                // Restore and RestoreDefault reach this override, so the text box follows.
                base.Value = value;
                textBox1.Text = value;
            }
        }

        public override string ValueTipMsg
        {
            set { SetValueTipMsg(textBox1, value); }
        }
        
        private void button1_Click(object sender, EventArgs e)
        {
            // Assigning Value rewrites the text box, which can raise TextChanged and enable the
            // button again, so the disable below must come after this line.
            this.Value = textBox1.Text.Trim();
            // The button stays disabled until the next edit runs the check again.
            button1.Enabled = false;
        }

        private void TextBox1_TextChanged(object sender, EventArgs e)
        {
            var txt = textBox1.Text.Trim();
            // An empty RegexString accepts any text, and the match runs on the trimmed text.
            if (!string.IsNullOrEmpty(RegexString) && !Regex.IsMatch(txt, RegexString))
            {
                this.button1.Enabled = false;
                errorProvider1.SetError(textBox1, RegexTips);
            }
            else
            {
                // An empty message clears the error icon.
                errorProvider1.SetError(textBox1, "");
                this.button1.Enabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the text box and button beside the inherited label and picture box and wires
        /// the button's Click; TextChanged is attached in the constructor instead, after the first
        /// text is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.textBox1 = new TextBox();
            this.button1 = new ButtonX();
            this.errorProvider1 = new ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // Label_ItemText
            // 
            this.Label_ItemText.BackgroundStyle.CornerType = eCornerType.Square;
            this.Label_ItemText.Margin = new Padding(3, 3, 3, 3);
            this.Label_ItemText.Size = new System.Drawing.Size(44, 18);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(6, 16);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(176, 21);
            this.textBox1.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.AccessibleRole = AccessibleRole.PushButton;
            this.button1.ColorTable = eButtonColor.OrangeWithBackground;
            this.button1.Location = new System.Drawing.Point(186, 16);
            this.button1.Margin = new Padding(2, 2, 2, 2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(48, 18);
            this.button1.Style = eDotNetBarStyle.StyleManagerControlled;
            this.button1.TabIndex = 3;
            this.button1.Text = "确认";
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // BlockValueSetCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.Margin = new Padding(4, 4, 4, 4);
            this.Name = "BlockValueSetCtrl";
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.Controls.SetChildIndex(this.button1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
