/*
 * Base user control for one editable setting row: a caption label, a hidden picture box and an
 * owner-drawn tooltip, plus three strings holding the current, original and default values.
 * Subclasses add an editor, override Value so assignments from code also move the editor, and
 * write editor changes through base.Value. The base Value setter raises ValueChanged only when the
 * string changes. IsModified compares current against original, and Restore and RestoreDefault
 * reassign Value through the virtual property so the subclass editor follows. The row also tints
 * its background while focused.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ItemSetCtrlLibrary
{
    /// <summary>
    /// 设定项目控件的基类
    /// </summary>
    public class ItemSetCtrl : UserControl
    {
        #region 构造函数

        /// <summary>
        /// 缺省构造函数
        /// </summary>
        public ItemSetCtrl()
        {
            // The parameterless constructor starts with all three values empty, so IsModified is
            // false until Value changes.
            InitializeComponent();
            this.m_strOrgValue = "";
            this.m_strDefaultValue = "";
            this.m_strValue = "";
            this.FocusedBackColor = Color.WhiteSmoke;
            this.ModifiedFlagEnabled = true;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="val"></param>
        /// <param name="dft"></param>
        public ItemSetCtrl(string val, string dft)
        {
            // Current and original both start as val, so a freshly built control reports
            // IsModified false; dft is kept only for RestoreDefault.
            InitializeComponent();
            this.m_strValue = val;
            this.m_strOrgValue = val;
            this.m_strDefaultValue = dft;
            this.FocusedBackColor = Color.WhiteSmoke;
            this.ModifiedFlagEnabled = true;
        }       

        #endregion

        #region 属性定义
        #region 保护成员变量
        /// <summary>
        /// 值
        /// </summary>
        protected string m_strValue;
        /// <summary>
        /// 默认值
        /// </summary>
        protected string m_strDefaultValue;
        /// <summary>
        /// 初始值
        /// </summary>
        protected string m_strOrgValue;
        #endregion

        #region Text
        /// <summary>
        /// 标签文字内容
        /// </summary>
        [Browsable(false)]
        [Bindable(false)]
        public override string Text
        {
            get
            {
                // Text is redirected to the caption label, and the attributes hide it from the
                // property grid and data binding, so Text reads and writes the caption.
                return this.Label_ItemText.Text;
            }
            set
            {
                this.Label_ItemText.Text = value;
            }
        }
        #endregion

        #region 值(Value)
        /// <summary>
        /// 值
        /// </summary>
        public virtual string Value
        {
            get
            {
                return m_strValue;
            }
            set
            {
                // Equal strings are ignored, so assigning the same value twice raises ValueChanged
                // once, and a subclass handler writing an unchanged number raises nothing.
                if (m_strValue != value)
                {
                    m_strValue = value;
                    FireValueChangedEvent();
                }
            }
        }
        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue
        {
            get
            {
                return m_strDefaultValue;
            }
        }
        /// <summary>
        /// 原始值
        /// </summary>
        public string OrgValue
        {
            get
            {
                return m_strOrgValue;
            }
            set
            {
                // Setting OrgValue to the current Value makes IsModified false and gives Restore a
                // new target.
                m_strOrgValue = value;
            }
        }
        /// <summary>
        /// 是否修改
        /// </summary>
        public virtual bool IsModified
        {
            get
            {
                // This is a plain string comparison: "5" against "05" counts as modified even
                // though both mean the same number.
                return (m_strValue != m_strOrgValue);
            }
        }

        /// <summary>
        /// 边框内Tip消息设定
        /// </summary>
        public string FrameTipMsg
        {
            set 
            {
                // Tooltips attach per control, so the label gets the same text; the tip then shows
                // when hovering over either the caption or the frame.
                toolTip1.SetToolTip(this, value);
                toolTip1.SetToolTip(this.Label_ItemText, value);
            }
        }

        /// <summary>
        /// 内部控件的Tip消息设定
        /// </summary>
        public virtual string ValueTipMsg
        {
            // Does nothing here; subclasses override it to attach the tip to their own editor
            // through SetValueTipMsg.
            set
            {
            }
        }
        /// <summary>
        /// 获得焦点时的背景色
        /// </summary>
        public Color FocusedBackColor { get; set; }

        /// <summary>
        /// 修改标志
        /// </summary>
        public bool ModifiedFlagEnabled { get; set; }
        #endregion

        #endregion
        #region 保护方法
        /// <summary>
        /// Tip消息设定
        /// </summary>
        /// <param name="ctrl">控件</param>
        /// <param name="msg">消息</param>
        protected void SetValueTipMsg(Control ctrl, string msg)
        {
            toolTip1.SetToolTip(ctrl, msg);
        }

        #endregion

        #region 方法
        #region 公共方法
        /// <summary>
        /// 恢复到初始值
        /// </summary>
        public virtual void Restore()
        {
            // Goes through the virtual Value, so subclass overrides also update their editor, and
            // ValueChanged fires only if the value differs from the original.
            Value = m_strOrgValue;
        }
        /// <summary>
        /// 恢复到默认值
        /// </summary>
        public virtual void RestoreDefault()
        {
            // Takes the same path as Restore, but with the default captured at construction.
            Value = m_strDefaultValue;
        }

        /// <summary>
        /// 实际值的含义
        /// </summary>
        /// <param name="value">实际值</param>
        /// <returns></returns>
        public virtual string MeaningOfValue(string value)
        {
            // 将实际值转化为显示值
            return value;
        }
        /// <summary>
        /// 设定值转换成实际值
        /// </summary>
        /// <param name="value">设定值</param>
        /// <returns></returns>
        public virtual string ActualValue(string value)
        {
            // 将上下限值转化为实际值
            return value;
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// 触发值已改变的事件
        /// </summary>
        protected void FireValueChangedEvent()
        {
            // Handlers receive a null EventArgs, not EventArgs.Empty.
            if (ValueChanged != null)
            {
                ValueChanged(this, null);
            }
        }
        /// <summary>
        /// 装载控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSetCtrl_Load(object sender, EventArgs e)
        {
            // Records the background color at load time as the color to restore on Leave.
            m_BackColor = this.BackColor;
        }
        /// <summary>
        /// 当单击边框时，转换到Focus处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSetCtrl_MouseClick(object sender, MouseEventArgs e)
        {
            this.Focus();
        }
        /// <summary>
        /// 当控件获取焦点时，背景色改变为获得焦点时的背景色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSetCtrl_Enter(object sender, EventArgs e)
        {
            // The current color is saved on every Enter, so a BackColor set by a caller while the
            // control is unfocused is what Leave restores.
            m_BackColor = this.BackColor;
            this.BackColor = this.FocusedBackColor;
        }
        /// <summary>
        /// 当控件失去焦点时，恢复原背景色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSetCtrl_Leave(object sender, EventArgs e)
        {
            this.BackColor = m_BackColor;
        }

        /// <summary>
        /// Tip消息显示的改造
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolTip1_Draw(object sender, DrawToolTipEventArgs e)
        {
            ToolTip tt = ((ToolTip)sender);
            // Fills the tip bounds with the tooltip's back color and draws the standard border;
            // because OwnerDraw is true, this handler does all of the tip's rendering.
            using (Brush bk = new System.Drawing.SolidBrush(tt.BackColor))
            {
                e.Graphics.FillRectangle(bk, e.Bounds);
                e.DrawBorder();
            }

            using (Brush textBrush = new System.Drawing.SolidBrush(tt.ForeColor))
            {
                using StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.FormatFlags = StringFormatFlags.NoWrap;
                stringFormat.Trimming = StringTrimming.None;
                e.Graphics.DrawString(e.ToolTipText, e.Font, textBrush, e.Bounds, stringFormat);
            }
        }
        #endregion
        #endregion
        #region 事件

        /// <summary>
        /// 值发生改变事件
        /// </summary>
        public event EventHandler ValueChanged;

        #endregion

        #region 私有变量
        /// <summary>
        /// Background color to restore on Leave, refreshed at Load and on every Enter.
        /// </summary>
        private Color m_BackColor;

        #endregion        

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Protected so subclasses can include it in their own layout; it starts hidden.
        /// </summary>
        protected System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// Shared tooltip for the frame, the label and subclass editors; it is created in the
        /// components container, so it is disposed with it.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip1;
        protected DevComponents.DotNetBar.LabelX Label_ItemText;

        /// <summary>
        /// 清理所有正在使用的资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container holding toolTip1 before the UserControl's own cleanup.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemSetCtrl));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.Label_ItemText = new DevComponents.DotNetBar.LabelX();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.InitialImage")));
            this.pictureBox1.Location = new System.Drawing.Point(235, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // toolTip1
            // 
            this.toolTip1.OwnerDraw = true;
            this.toolTip1.ShowAlways = true;
            this.toolTip1.Draw += new System.Windows.Forms.DrawToolTipEventHandler(this.toolTip1_Draw);
            // 
            // Label_ItemText
            // 
            this.Label_ItemText.AutoSize = true;
            this.Label_ItemText.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.Label_ItemText.Location = new System.Drawing.Point(-1, 0);
            this.Label_ItemText.Margin = new System.Windows.Forms.Padding(2);
            this.Label_ItemText.Name = "Label_ItemText";
            this.Label_ItemText.Size = new System.Drawing.Size(44, 18);
            this.Label_ItemText.TabIndex = 2;
            this.Label_ItemText.Text = "项目名";
            // 
            // ItemSetCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.Label_ItemText);
            this.Controls.Add(this.pictureBox1);
            this.Name = "ItemSetCtrl";
            this.Size = new System.Drawing.Size(350, 42);
            this.Load += new System.EventHandler(this.ItemSetCtrl_Load);
            this.Enter += new System.EventHandler(this.ItemSetCtrl_Enter);
            this.Leave += new System.EventHandler(this.ItemSetCtrl_Leave);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ItemSetCtrl_MouseClick);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
