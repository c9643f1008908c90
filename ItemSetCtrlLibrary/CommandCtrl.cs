/*
 * A settings row made of one checkbox that acts as a pending command rather than a stored value.
 * Being checked is what counts as modified, and both restore operations simply uncheck it.
 * Checkbox changes are reported through FireValueChangedEvent.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;

namespace ItemSetCtrlLibrary
{
    public class CommandCtrl : ItemSetCtrl
    {
        private System.ComponentModel.IContainer components;
        private CheckBoxX checkBox1;

        public CommandCtrl()
        {
            InitializeComponent();
        }

        public bool Checked
        {
            get { return checkBox1.Checked; }
            set { checkBox1.Checked = value; }
        }

        public override string Value
        {
            get { return base.Value; }
            set
            {
                // Writes the base field directly, so neither the checkbox nor IsModified is
                // affected.
                m_strValue = value;
            }
        }

        public override bool IsModified
        {
            // Reports modified exactly while the box is checked, whatever the stored value string
            // is.
            get { return this.Checked; }
        }

        public override void Restore()
        {
            Checked = false;
        }

        public override void RestoreDefault()
        {
            Checked = false;
        }

        public override string ValueTipMsg
        {
            set { SetValueTipMsg(this, value); }
        }

        /// <summary>
        /// Also reached when Restore or RestoreDefault change Checked from code.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            FireValueChangedEvent();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommandCtrl));
            this.checkBox1 = new CheckBoxX();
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
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.BackgroundStyle.CornerType = eCornerType.Square;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Style = eDotNetBarStyle.StyleManagerControlled;
            this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
            // 
            // CommandCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.checkBox1);
            this.Name = "CommandCtrl";
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.Label_ItemText, 0);
            this.Controls.SetChildIndex(this.checkBox1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
