using System.Drawing;
using System.Windows.Forms;
using DevComponents.Editors;

namespace MetaOCRSet
{
    partial class MetaOcrSet
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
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
        /// The dialog: the toolbar (rule and image commands), on the left the task tree and the
        /// task editor (a common page and one page per text line, stepped through with the
        /// Next/Return buttons), on the right the image with its browse and zoom bar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new ToolTip(this.components);

            // toolbar
            this.toolStrip1 = new ToolStrip { Dock = DockStyle.Top };
            this.ts_OCR_Query = Tool("查询", this.ts_OCR_Query_Click);
            this.ts_OCR_Send = Tool("发送", this.ts_OCR_Send_Click);
            this.ts_OCR_Copy = Tool("复制", this.ts_OCR_Copyedit_Click);
            this.ts_OCR_Paste = Tool("粘贴", this.ts_OCR_Paste_Click);
            this.ts_OCR_CopyBarcode = Tool("复制条码", this.ts_OCR_CopyBarcode_Click);
            this.ts_OCR_Save = Tool("保存", this.ts_OCR_Save_Click);
            this.ts_OCR_Open = Tool("打开", this.ts_OCR_Open_Click);
            this.ts_OCR_Image = Tool("获取图像", this.ts_OCR_Image_Click);
            this.ts_OCR_OpenImage = Tool("打开图像", this.ts_OCR_OpenImage_Click);
            this.ts_OCR_Debug = Tool("调试", this.ts_OCR_Debug_Click);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.ts_OCR_Query, this.ts_OCR_Send, this.ts_OCR_Copy, this.ts_OCR_Paste,
                this.ts_OCR_CopyBarcode, this.ts_OCR_Save, this.ts_OCR_Open, this.ts_OCR_Image, this.ts_OCR_OpenImage, this.ts_OCR_Debug });

            this.statusStrip1 = new StatusStrip();
            this.lab_state_Info = new ToolStripStatusLabel();
            this.statusStrip1.Items.Add(this.lab_state_Info);

            // task tree
            this.panel1 = new Panel { Dock = DockStyle.Left, Width = 410 };
            this.Gp_Treeview = new GroupBox { Text = "任务", Dock = DockStyle.Top, Height = 250 };
            this.treeView1 = new TreeView { Location = new Point(6, 18), Size = new Size(300, 224), HideSelection = false, ShowNodeToolTips = true };
            this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
            this.btn_TreeCreate = Btn(this.Gp_Treeview, "新建", 314, 18, this.btn_TreeCreate_Click);
            this.Btn_TreeEdit = Btn(this.Gp_Treeview, "编辑", 314, 52, this.Btn_TreeEdit_Click);
            this.btn_TreeDel = Btn(this.Gp_Treeview, "删除", 314, 86, this.btn_TreeDel_Click);
            this.btl_TreeDelAll = Btn(this.Gp_Treeview, "全部删除", 314, 120, this.btl_TreeDelAll_Click);
            this.btn_TreeUp = Btn(this.Gp_Treeview, "上移", 314, 154, this.btn_TreeUp_Click);
            this.btn_TreeDown = Btn(this.Gp_Treeview, "下移", 314, 188, this.btn_TreeDown_Click);
            this.Gp_Treeview.Controls.Add(this.treeView1);

            // task editor: steps, tips and the four pages
            this.Gp_TaskEdit = new GroupBox { Text = "OCR配置", Dock = DockStyle.Fill };
            this.Ps_TaskSteps = new FlowLayoutPanel { Location = new Point(6, 18), Size = new Size(396, 20) };
            this.Btn_TaskCommonSet = Step("通用设置");
            this.Btn_Line1Set = Step("第1行设置");
            this.Btn_LIne2Set = Step("第2行设置");
            this.Btn_Line3Set = Step("第3行设置");
            this.lab_Tips = new Label { Text = "编辑中：完成全部步骤后菜单恢复可用", ForeColor = Color.Red, Location = new Point(6, 40), AutoSize = true, Visible = false };
            this.tabControl1 = new DevComponents.DotNetBar.TabControl { Location = new Point(6, 58), Size = new Size(398, 330) };
            this.Gp_TaskEdit.Controls.AddRange(new Control[] { this.Ps_TaskSteps, this.lab_Tips, this.tabControl1 });

            // page 0: lines, location, area, offset
            TabPage page0 = Page("通用设置");
            Lbl(page0, "字符行数", 10, 14);
            this.Int_LineCount = Int(page0, 110, 12, 1, 3, 1);
            Lbl(page0, "定位方式", 10, 44);
            this.cmb_locType = Cmb(page0, 110, 42, "-1", "0", "1", "2");
            this.cmb_locType.Enabled = false;
            this.ck_isSelectArea = Chk(page0, "框选区域", 10, 74, this.ck_isSelectArea_CheckedChanged);
            this.Btn_AreaSelect = Btn(page0, "框选", 200, 72, this.Btn_AreaSelect_Click);
            this.panel_Area = new Panel { Location = new Point(10, 100), Size = new Size(370, 60), Enabled = false };
            Lbl(this.panel_Area, "X1", 0, 6);
            this.Int_StartX = Int(this.panel_Area, 30, 4, 0, 1278, 0);
            Lbl(this.panel_Area, "X2", 180, 6);
            this.Int_EndX = Int(this.panel_Area, 210, 4, 0, 1279, 0);
            Lbl(this.panel_Area, "Y1", 0, 34);
            this.Int_StartY = Int(this.panel_Area, 30, 32, 0, 958, 0);
            Lbl(this.panel_Area, "Y2", 180, 34);
            this.Int_EndY = Int(this.panel_Area, 210, 32, 0, 959, 0);
            this.ck_IsOffSet = Chk(page0, "偏移", 10, 170, this.ck_IsOffSet_CheckedChanged);
            this.panel_Offset = new Panel { Location = new Point(10, 196), Size = new Size(370, 60), Enabled = false };
            Lbl(this.panel_Offset, "X", 0, 6);
            this.int_OffsetX = Int(this.panel_Offset, 30, 4, 0, 1279, 0);
            Lbl(this.panel_Offset, "Y", 180, 6);
            this.int_OffsetY = Int(this.panel_Offset, 210, 4, 0, 959, 0);
            Lbl(this.panel_Offset, "角度", 0, 34);
            this.int_OffsetAngle = Int(this.panel_Offset, 30, 32, -360, 360, 0);
            page0.Controls.AddRange(new Control[] { this.panel_Area, this.panel_Offset });
            this.Btn_Next0 = Btn(page0, "下一步", 290, 266, this.Btn_Next0_Click);

            // pages 1-3: one text line each
            TabPage page1 = Page("第1行设置");
            Row(page1, this.ck_Row1Angle_CheckedChanged, out this.ck_Row1Angle, out this.int_Row1Angle, out this.int_Row1AngleRange, out this.int_MinRowAngle1,
                out this.int_MaxRowAngle1, out this.int_CharsCount1, out this.int_IndexORI1, out this.cmb_BackGroundType1, out this.ck_Row1Height,
                out this.int_RowMinHeight1, out this.int_RowMaxHeight1, out this.int_CharsMinCgap1, out this.int_CharsMaxCgap1);
            this.btn_CharsSelectlist1 = Btn(page1, "字符匹配", 10, 224, this.btn_CharsSelectlist1_Click);
            this.lab_CharsSelectlist1 = Lbl(page1, "字符输出匹配：0项", 110, 230);
            this.Btn_Return1 = Btn(page1, "上一步", 190, 266, this.Btn_Return1_Click);
            this.Btn_Next1 = Btn(page1, "下一步", 290, 266, this.Btn_Next1_Click);

            TabPage page2 = Page("第2行设置");
            Row(page2, null, out this.ck_Row2Angle, out this.int_Row2Angle, out this.int_Row2AngleRange, out this.int_MinRowAngle2,
                out this.int_MaxRowAngle2, out this.int_CharsCount2, out this.int_IndexORI2, out this.cmb_BackGroundType2, out this.ck_Row2Height,
                out this.int_RowMinHeight2, out this.int_RowMaxHeight2, out this.int_CharsMinCgap2, out this.int_CharsMaxCgap2);
            this.btn_CharsSelectList2 = Btn(page2, "字符匹配", 10, 224, this.btn_CharsSelectList2_Click);
            this.lab_CharsSelectlist2 = Lbl(page2, "字符输出匹配：0项", 110, 230);
            this.Btn_Return2 = Btn(page2, "上一步", 190, 266, this.Btn_Return2_Click);
            this.Btn_Next2 = Btn(page2, "下一步", 290, 266, this.Btn_Next2_Click);

            TabPage page3 = Page("第3行设置");
            Row(page3, null, out this.ck_Row3Angle, out this.int_Row3Angle, out this.int_Row3AngleRange, out this.int_MinRowAngle3,
                out this.int_MaxRowAngle3, out this.int_CharsCount3, out this.int_IndexORI3, out this.cmb_BackGroundType3, out this.ck_Row3Height,
                out this.int_RowMinHeight3, out this.int_RowMaxHeight3, out this.int_CharsMinCgap3, out this.int_CharsMaxCgap3);
            this.btn_CharsSelectList3 = Btn(page3, "字符匹配", 10, 224, this.btn_CharsSelectList3_Click);
            this.lab_CharsSelectlist3 = Lbl(page3, "字符输出匹配：0项", 110, 230);
            this.Btn_Return3 = Btn(page3, "上一步", 190, 266, this.Btn_Return3_Click);
            this.Btn_Next3 = Btn(page3, "完成", 290, 266, this.Btn_Next3_Click);
            this.ck_Row2Angle.Enabled = this.ck_Row3Angle.Enabled = false;
            this.panel1.Controls.AddRange(new Control[] { this.Gp_TaskEdit, this.Gp_Treeview });

            // image: the scrolled picture and its bar
            this.panel_ImageWnd = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.DimGray };
            this.pictureBox = new PictureBox { Location = new Point(0, 0), Size = new Size(640, 480), SizeMode = PictureBoxSizeMode.Zoom };
            this.panel_ImageWnd.Controls.Add(this.pictureBox);
            Panel imageBar = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            this.btn_LastImage = Btn(imageBar, "上一张", 4, 4, this.btn_LastImage_Click);
            this.btn_NextImage = Btn(imageBar, "下一张", 94, 4, this.btn_NextImage_Click);
            this.Btn_DeleteImage = Btn(imageBar, "删除图像", 184, 4, this.Btn_DeleteImage_Click);
            this.btn_ZoomOut = Btn(imageBar, "缩小", 284, 4, this.btn_ZoomOut_Click);
            this.btn_ZoomIn = Btn(imageBar, "放大", 374, 4, this.btn_ZoomIn_Click);
            this.cbo_Img_Ratio = Cmb(imageBar, 464, 8);
            this.cbo_Img_Ratio.SelectedIndexChanged += new System.EventHandler(this.cmb_Zoom_SelectedIndexChanged);
            this.lab_ImageSequence = Lbl(imageBar, "0/0", 580, 10);
            this.lab_ImageSize = Lbl(imageBar, "0,0", 650, 10);

            // MetaOcrSet
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1200, 720);
            this.Controls.AddRange(new Control[] { this.panel_ImageWnd, imageBar, this.panel1, this.statusStrip1, this.toolStrip1 });
            this.Name = "MetaOcrSet";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "OCR";
        }

        private static ToolStripButton Tool(string text, System.EventHandler click)
        {
            ToolStripButton button = new ToolStripButton { Text = text, DisplayStyle = ToolStripItemDisplayStyle.Text };
            button.Click += click;
            return button;
        }

        private static Button Btn(Control parent, string text, int x, int y, System.EventHandler click)
        {
            Button button = new Button { Text = text, Location = new Point(x, y), Size = new Size(86, 26) };
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        private static Label Lbl(Control parent, string text, int x, int y)
        {
            Label label = new Label { Text = text, Location = new Point(x, y), AutoSize = true };
            parent.Controls.Add(label);
            return label;
        }

        private static CheckBox Chk(Control parent, string text, int x, int y, System.EventHandler checkedChanged)
        {
            CheckBox check = new CheckBox { Text = text, Location = new Point(x, y), AutoSize = true };
            if (checkedChanged != null) check.CheckedChanged += checkedChanged;
            parent.Controls.Add(check);
            return check;
        }

        private static ComboBox Cmb(Control parent, int x, int y, params object[] items)
        {
            ComboBox combo = new ComboBox { Location = new Point(x, y), Size = new Size(100, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(items);
            parent.Controls.Add(combo);
            return combo;
        }

        private static IntegerInput Int(Control parent, int x, int y, int min, int max, int value, bool visible = true)
        {
            IntegerInput input = new IntegerInput { Location = new Point(x, y), Size = new Size(90, 21), MinValue = min, MaxValue = max, Value = value, ShowUpDown = true, Visible = visible };
            parent.Controls.Add(input);
            return input;
        }

        private ProgressBar Step(string text)
        {
            ProgressBar step = new ProgressBar { Size = new Size(90, 12) };
            this.toolTip1.SetToolTip(step, text);
            this.Ps_TaskSteps.Controls.Add(step);
            return step;
        }

        private TabPage Page(string text)
        {
            TabPage page = new TabPage(text);
            this.tabControl1.TabPages.Add(page);
            return page;
        }

        /// <summary>The settings every line page has; the min/max angles are computed from the shown angle and range.</summary>
        private static void Row(TabPage page, System.EventHandler angleChanged, out CheckBox angleCheck, out IntegerInput angle, out IntegerInput range,
            out IntegerInput minAngle, out IntegerInput maxAngle, out IntegerInput charsCount, out IntegerInput indexOri, out ComboBox backGround,
            out CheckBox height, out IntegerInput minHeight, out IntegerInput maxHeight, out IntegerInput minGap, out IntegerInput maxGap)
        {
            angleCheck = Chk(page, "角度", 10, 12, angleChanged);
            angle = Int(page, 110, 12, 0, 359, 0);
            range = Int(page, 250, 12, 0, 90, 5);
            minAngle = Int(page, 0, 0, -360, 360, 0, false);
            maxAngle = Int(page, 0, 0, -360, 360, 0, false);
            Lbl(page, "±", 220, 14);
            Lbl(page, "字符数量", 10, 44);
            charsCount = Int(page, 110, 42, 0, 99, 0);
            Lbl(page, "行序号", 10, 74);
            indexOri = Int(page, 110, 72, 0, 99, 0);
            Lbl(page, "背景模式", 10, 104);
            backGround = Cmb(page, 110, 102, "黑底白字", "白底黑字");
            height = Chk(page, "字符高度", 10, 134, null);
            minHeight = Int(page, 110, 132, 1, 960, 1);
            maxHeight = Int(page, 250, 132, 1, 960, 1);
            Lbl(page, "字符间隔", 10, 164);
            minGap = Int(page, 110, 162, 0, 200, 0);
            maxGap = Int(page, 250, 162, 0, 200, 0);
        }

        #endregion

        private ToolTip toolTip1;
        private ToolStrip toolStrip1;
        private ToolStripButton ts_OCR_Query;
        private ToolStripButton ts_OCR_Send;
        private ToolStripButton ts_OCR_Copy;
        private ToolStripButton ts_OCR_Paste;
        private ToolStripButton ts_OCR_CopyBarcode;
        private ToolStripButton ts_OCR_Save;
        private ToolStripButton ts_OCR_Open;
        private ToolStripButton ts_OCR_Image;
        private ToolStripButton ts_OCR_OpenImage;
        private ToolStripButton ts_OCR_Debug;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lab_state_Info;
        private Panel panel1;
        private GroupBox Gp_Treeview;
        private TreeView treeView1;
        private Button btn_TreeCreate;
        private Button Btn_TreeEdit;
        private Button btn_TreeDel;
        private Button btl_TreeDelAll;
        private Button btn_TreeUp;
        private Button btn_TreeDown;
        private GroupBox Gp_TaskEdit;
        private FlowLayoutPanel Ps_TaskSteps;
        private ProgressBar Btn_TaskCommonSet;
        private ProgressBar Btn_Line1Set;
        private ProgressBar Btn_LIne2Set;
        private ProgressBar Btn_Line3Set;
        private Label lab_Tips;
        private DevComponents.DotNetBar.TabControl tabControl1;
        private IntegerInput Int_LineCount;
        private ComboBox cmb_locType;
        private CheckBox ck_isSelectArea;
        private Button Btn_AreaSelect;
        private Panel panel_Area;
        private IntegerInput Int_StartX;
        private IntegerInput Int_EndX;
        private IntegerInput Int_StartY;
        private IntegerInput Int_EndY;
        private CheckBox ck_IsOffSet;
        private Panel panel_Offset;
        private IntegerInput int_OffsetX;
        private IntegerInput int_OffsetY;
        private IntegerInput int_OffsetAngle;
        private Button Btn_Next0;
        private CheckBox ck_Row1Angle, ck_Row2Angle, ck_Row3Angle;
        private IntegerInput int_Row1Angle, int_Row2Angle, int_Row3Angle;
        private IntegerInput int_Row1AngleRange, int_Row2AngleRange, int_Row3AngleRange;
        private IntegerInput int_MinRowAngle1, int_MinRowAngle2, int_MinRowAngle3;
        private IntegerInput int_MaxRowAngle1, int_MaxRowAngle2, int_MaxRowAngle3;
        private IntegerInput int_CharsCount1, int_CharsCount2, int_CharsCount3;
        private IntegerInput int_IndexORI1, int_IndexORI2, int_IndexORI3;
        private ComboBox cmb_BackGroundType1, cmb_BackGroundType2, cmb_BackGroundType3;
        private CheckBox ck_Row1Height, ck_Row2Height, ck_Row3Height;
        private IntegerInput int_RowMinHeight1, int_RowMinHeight2, int_RowMinHeight3;
        private IntegerInput int_RowMaxHeight1, int_RowMaxHeight2, int_RowMaxHeight3;
        private IntegerInput int_CharsMinCgap1, int_CharsMinCgap2, int_CharsMinCgap3;
        private IntegerInput int_CharsMaxCgap1, int_CharsMaxCgap2, int_CharsMaxCgap3;
        private Button btn_CharsSelectlist1;
        private Button btn_CharsSelectList2;
        private Button btn_CharsSelectList3;
        private Label lab_CharsSelectlist1, lab_CharsSelectlist2, lab_CharsSelectlist3;
        private Button Btn_Return1, Btn_Return2, Btn_Return3;
        private Button Btn_Next1, Btn_Next2, Btn_Next3;
        private Panel panel_ImageWnd;
        private PictureBox pictureBox;
        private Button btn_LastImage;
        private Button btn_NextImage;
        private Button Btn_DeleteImage;
        private Button btn_ZoomIn;
        private Button btn_ZoomOut;
        private ComboBox cbo_Img_Ratio;
        private Label lab_ImageSequence;
        private Label lab_ImageSize;
    }
}
