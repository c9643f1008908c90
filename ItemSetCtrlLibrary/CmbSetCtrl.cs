/*
 * A settings row that lets the user pick one entry from a value-to-meaning dictionary. The combo
 * box shows each meaning as item text and keeps the key as the item value. Setting Value from code
 * only changes the displayed text, while the stored value changes when the OK button is clicked,
 * which maps the selected index back to a dictionary key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using DevComponents.Editors;

namespace ItemSetCtrlLibrary
{
    public class CmbSetCtrl : ItemSetCtrl
    {
        /// <summary>
        /// Keys are stored values and entries are the meanings shown. The combo items are built in
        /// this dictionary's enumeration order, and button1_Click relies on that order.
        /// </summary>
        private readonly Dictionary<string, string> _list;
        private readonly bool _isSimple;	// 简单模式时不进行值和含义的转换
        private System.ComponentModel.IContainer components;
        private ButtonX button1;
        private ComboBoxEx ComboBox_Value;

        public CmbSetCtrl(string val, string dft, Dictionary<string, string> valueMeaningList) : base(val, dft)
        {
            InitializeComponent();
            _list = valueMeaningList;
            _isSimple = false;
            ComboBox_Value.Items.Clear();
            foreach (var pair in _list)
            {
                ComboItem cItem = new ComboItem();
                cItem.Value = pair.Key;
                cItem.Text = pair.Value;
                ComboBox_Value.Items.Add(cItem);
            }
            // Shows the meaning of the current Value, and throws KeyNotFoundException if that
            // value is not a key.
            ComboBox_Value.Text = _list[Value];
        }

        /// <summary>
        /// 获取或设定当前参数的值
        /// </summary>
        public sealed override string Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                if (_isSimple)
                {
                    ComboBox_Value.Text = value;
                    return;
                }
                // A value missing from _list throws KeyNotFoundException after base.Value has
                // already been set.
                ComboBox_Value.Text = _list[value];
            }
        }

        public override string MeaningOfValue(string value)
        {
            if (_isSimple)
                return base.MeaningOfValue(value);
            // Unknown keys yield 未知 instead of throwing, unlike the Value setter.
            if (!_list.Keys.Contains(value))
                return "未知";
            return _list[value];
        }

        public override string ActualValue(string value)
        {
            return value;
        }

        public override string ValueTipMsg
        {
            set { SetValueTipMsg(ComboBox_Value, value); }
        }

        /// <summary>
        /// Items were added in _list's enumeration order, so index i maps to
        /// _list.ElementAt(i).Key. For example, picking the second item of {"0":"关","1":"开"} stores
        /// "1". With no selection (index -1), nothing is stored.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            if (ComboBox_Value.SelectedIndex == -1)
                return;
            if (_isSimple)
            {
                base.Value = ComboBox_Value.Text;
            }
            else base.Value = _list.ElementAt(ComboBox_Value.SelectedIndex).Key;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CmbSetCtrl));
            this.button1 = new ButtonX();
            this.ComboBox_Value = new ComboBoxEx();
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
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // ComboBox_Value
            // 
            resources.ApplyResources(this.ComboBox_Value, "ComboBox_Value");
            this.ComboBox_Value.DisplayMember = "Text";
            this.ComboBox_Value.DrawMode = DrawMode.OwnerDrawFixed;
            this.ComboBox_Value.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ComboBox_Value.FormattingEnabled = true;
            this.ComboBox_Value.Name = "ComboBox_Value";
            this.ComboBox_Value.Style = eDotNetBarStyle.StyleManagerControlled;
            // 
            // CmbSetCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.ComboBox_Value);
            this.Controls.Add(this.button1);
            this.Name = "CmbSetCtrl";
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.button1, 0);
            this.Controls.SetChildIndex(this.ComboBox_Value, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
