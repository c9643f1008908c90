/*
 * Edits an IP address setting with an address box and a confirm button. Typed input is stored only
 * when the button is clicked and the address passes validation: either a caller-supplied regular
 * expression or, when none is set, a check that it does not end in "255". Failures are shown
 * through an ErrorProvider next to the box. ActualValue turns a dotted address into a
 * four-character string, one character per octet.
 */
using DevComponents.DotNetBar;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ItemSetCtrlLibrary
{
    public sealed class IpSetCtrl : ItemSetCtrl
    {
        /// <summary>
        /// When empty, button1_Click falls back to the built-in "255" suffix check; otherwise the
        /// address must match this pattern.
        /// </summary>
        public string RegexString { get; set; } = string.Empty;
        /// <summary>
        /// Error text shown beside the box when RegexString is set and the address does not match.
        /// </summary>
        public string RegexTips { get; set; } = string.Empty;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="val">实际值</param>
        /// <param name="dft">默认值</param>
        public IpSetCtrl(string val, string dft)
            : base(val, dft)
        {
            InitializeComponent();
            // Shows the stored value in the address box; nothing is written back until the button
            // is clicked.
            this.ipAddressInput1.Value = this.Value;
        }

        /// <summary>
        /// 更改按钮处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, EventArgs e)
        {
            // An empty or null box is ignored: no validation runs and the stored value stays as it
            // is.
            if (this.ipAddressInput1.Value?.Length > 0)
            {
                string ipStr = this.ipAddressInput1.Value;
                if(string.IsNullOrEmpty(this.RegexString))
                {
                   if(ipStr.EndsWith("255"))
                    {
                        this.errorProvider1.SetError(this.ipAddressInput1, "Can not end with 255");
                        return;
                    }
                    else
                    {
                        this.errorProvider1.Clear();
                    }
                }
                else
                {
                    if (Regex.IsMatch(ipStr, this.RegexString))
                    {
                        this.errorProvider1.Clear();
                    }
                    else
                    {
                        this.errorProvider1.SetError(this.ipAddressInput1, this.RegexTips);
                        return;
                    }                    
                }

                this.errorProvider1.SetError(this.ipAddressInput1, "");
                // Assigning the overridden Value stores the string, raising ValueChanged only if
                // it differs, and writes it back into the box.
                this.Value = this.ipAddressInput1.Value;
            }
        }

        /// <summary>
        /// 值
        /// </summary>
        public override string Value
        {
            get { return base.Value; }
            set
            {
                // Restore and RestoreDefault reach this override, so the address box follows.
                base.Value = value;
                this.ipAddressInput1.Value = value;
            }
        }

        #region 方法
        /// <summary>
        /// 设定值转换成实际值
        /// </summary>
        /// <param name="value">设定值</param>
        /// <returns></returns>
        public override string ActualValue(string value)
        {
            // Strings shorter than five characters, and any string without exactly four
            // dot-separated parts, map to the same fixed one-character result.
            if(value.Length <5)
            {
                return "ÿ";
            }
            else
            {
                string[] strArr = value.Split('.');
                if(strArr.Length != 4)
                {
                    return "ÿ";
                }
                else
                {
                    return ((char)int.Parse(strArr[0])).ToString() + ((char)int.Parse(strArr[1])).ToString() + ((char)int.Parse(strArr[2])).ToString() + ((char)int.Parse(strArr[3])).ToString();
                }
            }
        }
        /// <summary>
        /// 实际值的的含义
        /// </summary>
        /// <param name="value">实际值</param>
        /// <returns></returns>
        public override string MeaningOfValue(string value)
        { 
            // 将实际值转化为显示值
            return value;
        }
        /// <summary>
        /// ipSetting值Tip消息设定（鼠标移动到控件上是的提示）
        /// </summary>
        public override string ValueTipMsg
        {
            set 
            {
                SetValueTipMsg(this.ipAddressInput1, value);
            }
        }
        #endregion

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components = null;
        private DevComponents.Editors.IpAddressInput ipAddressInput1;
        private DevComponents.DotNetBar.ButtonX button1;
        private System.Windows.Forms.ErrorProvider errorProvider1;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IpSetCtrl));
            this.ipAddressInput1 = new DevComponents.Editors.IpAddressInput();
            this.button1 = new DevComponents.DotNetBar.ButtonX();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ipAddressInput1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // Label_ItemText
            // 
            this.Label_ItemText.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            resources.ApplyResources(this.Label_ItemText, "Label_ItemText");
            // 
            // ipAddressInput1
            // 
            this.ipAddressInput1.AutoOverwrite = true;
            this.ipAddressInput1.BackgroundStyle.Class = "DateTimeInputBackground";
            this.ipAddressInput1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ipAddressInput1.ButtonFreeText.Shortcut = DevComponents.DotNetBar.eShortcut.F2;
            this.ipAddressInput1.ButtonFreeText.Visible = true;
            resources.ApplyResources(this.ipAddressInput1, "ipAddressInput1");
            this.ipAddressInput1.Name = "ipAddressInput1";
            this.ipAddressInput1.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            // 
            // button1
            // 
            this.button1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.button1.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // IpSetCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.ipAddressInput1);
            this.Name = "IpSetCtrl";
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.ipAddressInput1, 0);
            this.Controls.SetChildIndex(this.button1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ipAddressInput1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
