namespace MetaOCRSet
{
    partial class CharsListSet
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CharsListSet));
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.btn_OK = new DevComponents.DotNetBar.ButtonX();
            this.Btn_ClearRule = new DevComponents.DotNetBar.ButtonX();
            this.btn_DeleteRule = new DevComponents.DotNetBar.ButtonX();
            this.btn_AddRule = new DevComponents.DotNetBar.ButtonX();
            this.int_CharsIndex = new DevComponents.Editors.IntegerInput();
            this.labelX3 = new DevComponents.DotNetBar.LabelX();
            this.tb_Diy = new System.Windows.Forms.TextBox();
            this.ck_Up = new DevComponents.DotNetBar.Controls.CheckBoxX();
            this.labelX2 = new DevComponents.DotNetBar.LabelX();
            this.ck_Num = new DevComponents.DotNetBar.Controls.CheckBoxX();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.ck_low = new DevComponents.DotNetBar.Controls.CheckBoxX();
            this.labelX1 = new DevComponents.DotNetBar.LabelX();
            this.ck_Diy = new DevComponents.DotNetBar.Controls.CheckBoxX();
            this.panelEx1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.int_CharsIndex)).BeginInit();
            this.SuspendLayout();
            // 
            // panelEx1
            // 
            this.panelEx1.CanvasColor = System.Drawing.SystemColors.Control;
            this.panelEx1.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.panelEx1.Controls.Add(this.btn_OK);
            this.panelEx1.Controls.Add(this.Btn_ClearRule);
            this.panelEx1.Controls.Add(this.btn_DeleteRule);
            this.panelEx1.Controls.Add(this.btn_AddRule);
            this.panelEx1.Controls.Add(this.int_CharsIndex);
            this.panelEx1.Controls.Add(this.labelX3);
            this.panelEx1.Controls.Add(this.tb_Diy);
            this.panelEx1.Controls.Add(this.ck_Up);
            this.panelEx1.Controls.Add(this.labelX2);
            this.panelEx1.Controls.Add(this.ck_Num);
            this.panelEx1.Controls.Add(this.treeView1);
            this.panelEx1.Controls.Add(this.ck_low);
            this.panelEx1.Controls.Add(this.labelX1);
            this.panelEx1.Controls.Add(this.ck_Diy);
            this.panelEx1.DisabledBackColor = System.Drawing.Color.Empty;
            resources.ApplyResources(this.panelEx1, "panelEx1");
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemDesignTimeBorder;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.panelEx1.Style.GradientAngle = 90;
            // 
            // btn_OK
            // 
            this.btn_OK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            resources.ApplyResources(this.btn_OK, "btn_OK");
            this.btn_OK.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // Btn_ClearRule
            // 
            this.Btn_ClearRule.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            resources.ApplyResources(this.Btn_ClearRule, "Btn_ClearRule");
            this.Btn_ClearRule.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.Btn_ClearRule.Name = "Btn_ClearRule";
            this.Btn_ClearRule.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.Btn_ClearRule.Click += new System.EventHandler(this.Btn_ClearRule_Click);
            // 
            // btn_DeleteRule
            // 
            this.btn_DeleteRule.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            resources.ApplyResources(this.btn_DeleteRule, "btn_DeleteRule");
            this.btn_DeleteRule.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btn_DeleteRule.Name = "btn_DeleteRule";
            this.btn_DeleteRule.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btn_DeleteRule.Click += new System.EventHandler(this.btn_DeleteRule_Click);
            // 
            // btn_AddRule
            // 
            this.btn_AddRule.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btn_AddRule.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            resources.ApplyResources(this.btn_AddRule, "btn_AddRule");
            this.btn_AddRule.Name = "btn_AddRule";
            this.btn_AddRule.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btn_AddRule.Click += new System.EventHandler(this.btn_AddRule_Click);
            // 
            // int_CharsIndex
            // 
            // 
            // 
            // 
            this.int_CharsIndex.BackgroundStyle.Class = "DateTimeInputBackground";
            this.int_CharsIndex.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.int_CharsIndex.ButtonFreeText.Shortcut = DevComponents.DotNetBar.eShortcut.F2;
            resources.ApplyResources(this.int_CharsIndex, "int_CharsIndex");
            this.int_CharsIndex.MaxValue = 30;
            this.int_CharsIndex.MinValue = 1;
            this.int_CharsIndex.Name = "int_CharsIndex";
            this.int_CharsIndex.ShowUpDown = true;
            this.int_CharsIndex.Value = 1;
            // 
            // labelX3
            // 
            // 
            // 
            // 
            this.labelX3.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            resources.ApplyResources(this.labelX3, "labelX3");
            this.labelX3.Name = "labelX3";
            // 
            // tb_Diy
            // 
            resources.ApplyResources(this.tb_Diy, "tb_Diy");
            this.tb_Diy.Name = "tb_Diy";
            // 
            // ck_Up
            // 
            // 
            // 
            // 
            this.ck_Up.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ck_Up.Checked = true;
            this.ck_Up.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_Up.CheckValue = "Y";
            resources.ApplyResources(this.ck_Up, "ck_Up");
            this.ck_Up.Name = "ck_Up";
            this.ck_Up.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            // 
            // labelX2
            // 
            // 
            // 
            // 
            this.labelX2.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            resources.ApplyResources(this.labelX2, "labelX2");
            this.labelX2.Name = "labelX2";
            // 
            // ck_Num
            // 
            // 
            // 
            // 
            this.ck_Num.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ck_Num.Checked = true;
            this.ck_Num.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_Num.CheckValue = "Y";
            resources.ApplyResources(this.ck_Num, "ck_Num");
            this.ck_Num.Name = "ck_Num";
            this.ck_Num.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            // 
            // treeView1
            // 
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.Name = "treeView1";
            // 
            // ck_low
            // 
            // 
            // 
            // 
            this.ck_low.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ck_low.Checked = true;
            this.ck_low.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_low.CheckValue = "Y";
            resources.ApplyResources(this.ck_low, "ck_low");
            this.ck_low.Name = "ck_low";
            this.ck_low.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            // 
            // labelX1
            // 
            // 
            // 
            // 
            this.labelX1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            resources.ApplyResources(this.labelX1, "labelX1");
            this.labelX1.Name = "labelX1";
            // 
            // ck_Diy
            // 
            // 
            // 
            // 
            this.ck_Diy.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            resources.ApplyResources(this.ck_Diy, "ck_Diy");
            this.ck_Diy.Name = "ck_Diy";
            this.ck_Diy.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ck_Diy.CheckedChanged += new System.EventHandler(this.ck_Diy_CheckedChanged);
            // 
            // CharsListSet
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelEx1);
            this.Name = "CharsListSet";
            this.ShowIcon = false;
            this.panelEx1.ResumeLayout(false);
            this.panelEx1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.int_CharsIndex)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevComponents.DotNetBar.PanelEx panelEx1;
        private System.Windows.Forms.TextBox tb_Diy;
        private DevComponents.DotNetBar.Controls.CheckBoxX ck_Up;
        private DevComponents.DotNetBar.Controls.CheckBoxX ck_Num;
        private DevComponents.DotNetBar.Controls.CheckBoxX ck_low;
        private DevComponents.DotNetBar.Controls.CheckBoxX ck_Diy;
        private DevComponents.DotNetBar.LabelX labelX2;
        private System.Windows.Forms.TreeView treeView1;
        private DevComponents.DotNetBar.LabelX labelX1;
        private DevComponents.DotNetBar.ButtonX Btn_ClearRule;
        private DevComponents.DotNetBar.ButtonX btn_DeleteRule;
        private DevComponents.DotNetBar.ButtonX btn_AddRule;
        private DevComponents.Editors.IntegerInput int_CharsIndex;
        private DevComponents.DotNetBar.LabelX labelX3;
        private DevComponents.DotNetBar.ButtonX btn_OK;
    }
}
