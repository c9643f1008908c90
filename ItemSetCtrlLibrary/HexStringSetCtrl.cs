/*
 * Edits a value stored as a 0x-prefixed hex string, limited to a range of byte counts given as
 * text. The text box holds the digits without the prefix. Each edit trims them, checks the length,
 * the hex format and the byte range, previews the decoded characters through ValueTipMsg, and
 * enables or disables the confirm button. The button pads an odd digit count with a leading 0 and
 * stores "0x" plus the digits in Value, whose setter strips the prefix back into the text box.
 * ActualValue and MeaningOfValue decode a stored value the same way for display.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace ItemSetCtrlLibrary
{
    public class HexStringSetCtrl : ItemSetCtrl
    {
        private System.ComponentModel.IContainer components;
        private ButtonX button1;
        private TextBox textBox1;
        private LabelX labelX1;
        /// <summary>
        /// After the constructor, minBytes lies in 0..8 and maxBytes in 1..8, never below minBytes.
        /// </summary>
        private int minBytes = 1;
        private int maxBytes = 8;

        public HexStringSetCtrl(string val, string dft, string min, string max) : base(val, dft)
        {
            InitializeComponent();
            textBox1.TextChanged += textBox1_TextChanged;
            // This runs before min and max are read, so the TextChanged it raises uses the
            // defaults 1 and 8. The button is disabled at the end of the constructor for that
            // reason.
            textBox1.Text = StripHexPrefix(Value);
            // Convert.ToInt32 throws FormatException on text that is not a number and turns null
            // into 0.
            minBytes = Convert.ToInt32(min);
            maxBytes = Convert.ToInt32(max);
            // Ranges are in bytes. A min outside 0..8 becomes 1, a max outside 1..8 becomes 1, and
            // then max is raised to min. Example: min 0 and max 10 give 0..1.
            if (minBytes > 8 || minBytes < 0)
            {
                minBytes = 1;
            }
            if (maxBytes > 8 || maxBytes < 1)
            {
                maxBytes = 1;
            }
            if (maxBytes < minBytes)
            {
                maxBytes = minBytes;
            }
            button1.Enabled = false;
        }

        public override string ValueTipMsg
        {
            set { SetValueTipMsg(textBox1, value); }
        }

        public sealed override string Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                textBox1.Text = StripHexPrefix(Value);
            }
        }

        public override string ActualValue(string value)
        {
            // Values shorter than the prefix map to a fixed placeholder; "0x" alone decodes to an
            // empty string.
            if (value.Length < 2)
            {
                return "ÿ";
            }
            // Skips the two-character 0x prefix, so "0x4142" reads as "AB".
            return HexToString(value.Substring(2));
        }

        public override string MeaningOfValue(string value)
        {
            if (value.Length < 2)
            {
                return "NULL";
            }
            return HexToString(value.Substring(2));
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string s = textBox1.Text.Trim();
            // Empty input clears the value rather than storing a bare 0x prefix.
            if (s.Length < 1)
            {
                Value = string.Empty;
                button1.Enabled = false;
                return;
            }
            if (!Regex.IsMatch(s, "^[A-Fa-f0-9]+$"))
            {
                MessageBox.Show("Format Error,Not Hex String");
                return;
            }
            if (s.Length % 2 == 1)
            {
                // Example: "A" is stored as "0x0A", and "ABC" as "0x0ABC".
                s = "0" + s;
            }
            Value = "0x" + s;
            // The button is disabled after the Value assignment, because the setter rewrites the
            // text box and TextChanged would enable it again.
            button1.Enabled = false;
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            string s = textBox1.Text.Trim();
            // n bytes allow 2n-1 to 2n digits, since an odd count gets a leading 0. Example: min
            // 1 and max 4 accept 1 to 8 digits. Empty text only gets past this check when min is
            // 0.
            if ((minBytes != 0 && s.Length < minBytes * 2 - 1) || s.Length > maxBytes * 2)
            {
                button1.Enabled = false;
                ValueTipMsg = $@"Error,Input Length Range: {minBytes * 2} ~ {maxBytes * 2}";
                return;
            }
            // Reached only when minBytes is 0; empty text is allowed, and a click then clears
            // Value.
            if (s.Length < 1)
            {
                ValueTipMsg = "Null";
                button1.Enabled = true;
                return;
            }
            if (!Regex.IsMatch(s, "^[A-Fa-f0-9]+$"))
            {
                button1.Enabled = false;
                ValueTipMsg = "Format Error,Not Hex String";
                return;
            }
            if (s.Length % 2 == 1)
            {
                s = "0" + s;
            }
            // Example: "4142" previews as "AB"; the preview uses the padded digits, so "A" shows
            // as the character with code 0x0A.
            ValueTipMsg = HexToString(s);
            button1.Enabled = true;
        }

        private string StripHexPrefix(string value)
        {
            // Values of length 0 or 1 are returned unchanged, and "0x" alone becomes empty.
            if (value.Length > 1)
            {
                if (value.StartsWith("0x") || value.StartsWith("0X"))
                {
                    return value.Remove(0, 2);
                }
            }
            return value;
        }

        private string HexToString(string strHex)
        {
            string text = "";
            // A single digit or empty input returns an empty string. Only whole pairs are read, so
            // a trailing odd digit is ignored: "414" gives "A".
            if (strHex.Length > 1)
            {
                string[] hexPairs = new string[strHex.Length / 2];
                byte[] bytes = new byte[hexPairs.Length];
                for (int i = 0; i < hexPairs.Length; i++)
                {
                    hexPairs[i] = strHex.Substring(i * 2, 2);
                    // Convert.ToByte with base 16 throws FormatException on a pair that is not
                    // hex; the text-box path checks the format before calling.
                    bytes[i] = Convert.ToByte(hexPairs[i], 16);
                    // A zero byte is shown as a space.
                    if (bytes[i] == 0) bytes[i] = 0x20;
                }
                // Each byte becomes the char with the same code, so 0x41 gives 'A' and bytes above
                // 0x7F give code points U+0080 to U+00FF.
                text = bytes.Aggregate(text, (current, t) => current + ((char) t));
            }
            return text;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HexStringSetCtrl));
            this.button1 = new ButtonX();
            this.textBox1 = new TextBox();
            this.labelX1 = new LabelX();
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
            this.Label_ItemText.BackgroundStyle.CornerType = eCornerType.Square;
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.AccessibleRole = AccessibleRole.PushButton;
            this.button1.ColorTable = eButtonColor.OrangeWithBackground;
            this.button1.Name = "button1";
            this.button1.Style = eDotNetBarStyle.StyleManagerControlled;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.TextChanged += new EventHandler(this.textBox1_TextChanged);
            // 
            // labelX1
            // 
            resources.ApplyResources(this.labelX1, "labelX1");
            this.labelX1.BackgroundStyle.CornerType = eCornerType.Square;
            this.labelX1.Name = "labelX1";
            // 
            // HexStringSetCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.labelX1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.Name = "HexStringSetCtrl";
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.Controls.SetChildIndex(this.button1, 0);
            this.Controls.SetChildIndex(this.labelX1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
