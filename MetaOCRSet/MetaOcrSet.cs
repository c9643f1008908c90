/*
 * Drives a WinForms OCR setup dialog in which the user builds a list of up to eight OCR tasks,
 * each held as a MetaOcrSetData in metaOcrSetDatas and shown as a top-level node in treeView1.
 * Creating or editing a task locks the tree, unlocks the editor and walks the user through tab
 * pages (common settings, then one page per text row) using the Next and Return handlers, with
 * TabPageJump keeping the step progress bars in step. FinshTaskEdit writes the UI back into the
 * data, refreshes the tree and unlocks the tree and toolbar again. Tree operations (delete, move)
 * use a node's Index as the list index, so the tree's top-level nodes and metaOcrSetDatas must
 * stay in the same order. The host supplies callbacks such as ShowMsgBox through public delegate
 * fields.
 */
using DevComponents.DotNetBar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MetaOCRSet
{
    public partial class MetaOcrSet : Form
    {
        public string language { get; set; } = "zh";
        /// <summary>
        /// Default image dimensions; SetImageSize replaces them and also sets the coordinate limits
        /// of the area inputs.
        /// </summary>
        private Size ImageSize = new Size(1280,960);
        public string Version { get; } = "V1.0.6";
        public string DeviceName { get; set; } = "FV";
        /// <summary>
        /// Current rule string; the second constructor replaces it only when RuleParse accepts the
        /// string it is given.
        /// </summary>
        private string _rulesCode = "OCR&END";

        private bool isEditTask = false; //编辑标志
        private List<MetaOcrSetData> metaOcrSetDatas = new List<MetaOcrSetData>(); //参数集合，每个成员代表一个任务集
        private MetaOcrSetData metaOcrSetData = new MetaOcrSetData();
        
        /// <summary>
        /// Index into metaOcrSetDatas of the task in the editor, or -1 when no task is being
        /// edited; FinshTaskEdit sets it back to -1.
        /// </summary>
        private int editTaskIndex = -1;
        /// <summary>
        /// Counts tasks created in this session and builds node names such as "Task3"; deleting
        /// tasks never lowers it, so names keep counting up.
        /// </summary>
        private int taskNum = 0;
        private StringBuilder treeViewStr = new StringBuilder();
        private List<Bitmap> imageStreamList = new List<Bitmap>(10);
        private int ImageCount = 0;
        private int CurrentImageIndex = 0;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;
        Size rectSize = new Size(0, 0);
        float lastZoom = 1.0f;
        #region 界面图像绘制部分
        #region 界面事件
        /// <summary>
        /// Host-supplied callbacks. ShowMsgBox is invoked with no null check, so the host must
        /// assign it before the validation or limit paths in this class can run.
        /// </summary>
        public ShowMsgBoxDelegate ShowMsgBox;
        public LogInfoDelegate LogInfo;
        public SendAndReceiveDelegate SendAndReceive;
        public DValueChangedHandel DValueChanged;
        public ImageGetDelegate ImageGet;
        public BarcodeGetDelegate BarcodeGet;
        public DebugDelegate OcrDebug;
        #endregion

        #region 界面图像绘制
        #region Field area


        private RectangleF _rcRect = new RectangleF(200, 100, 300, 180);
        private float m_Zoom = 1.0f;
        private Region[] _rgAnchors = new Region[10];
        private RectMode rectMode = RectMode.none;
        /// <summary>
        /// Kept in radians, as the existing note says; any display in degrees needs a conversion.
        /// </summary>
        private float _snAngle = 0.0f; // in Radian
        private PointF _ptMouseDown = PointF.Empty;
        private RectangleF _rcMoveResizeInitRect;
        private PointF _ptResizeMouseDownCenterOrigin;
        private float _snRotationInitAngle;
        private RectangleF _rcResizeMouseUpRenderRect;
        private PointF _ptCenter = new PointF(200f, 100f);
        private Region _rgRect;
        private MouseOperation _eMouseOperation = MouseOperation.None;
        private Point m_StartPos;
        private int rowUpdateIndex;
        /// <summary>
        /// Cursor cache keyed by string.
        /// </summary>
        private IDictionary _oCollCursors = new Dictionary<string, Cursor>();
        /// <summary>
        /// Rectangle data for each of the up to three text rows, one list per row page.
        /// </summary>
        private List<RectData> row1RectDatas = new List<RectData>();
        private List<RectData> row2RectDatas = new List<RectData>();
        private List<RectData> row3RectDatas = new List<RectData>();
        #endregion //End of Field area
		#endregion
        #endregion

        public MetaOcrSet()
        {
            // The button state is set before NewPictureBox runs, but TabPageJump uses pictureBox2,
            // so no page jump may happen before NewPictureBox.
            InitializeComponent();
            SetButtonState(1); //设置按钮状态
            Gp_TaskEdit.Enabled = false;
            NewPictureBox();

            string[] zoomStr = { "7%", "10%", "15%", "20%", "25%", "30%", "50%", "70%", "100%", "150%", "200%", "300%", "400%", "500%", "600%", "800%" };
            cbo_Img_Ratio.Items.Clear();
            cbo_Img_Ratio.Items.AddRange(zoomStr);
            // Index 5 selects "30%" in the zoom list.
            cbo_Img_Ratio.SelectedIndex = 5;
        }

        public MetaOcrSet(string edtset, String deviceName, string lan)
        {
            InitializeComponent();
            SetButtonState(1); //设置按钮状态
            Gp_TaskEdit.Enabled = false;
            DeviceName = deviceName;
            language = lan; 
            // The shared Language.language is set before RuleParse and ReloadTreeview run, so any
            // text they produce already uses the chosen language.
            Language.language = language;
            if (RuleParse(edtset))
            {
                _rulesCode = edtset;
                ReloadTreeview(); //重新加载
            }
            NewPictureBox();

            string[] zoomStr = { "7%", "10%", "15%", "20%", "25%", "30%", "50%", "70%", "100%", "150%", "200%", "300%", "400%", "500%", "600%", "800%" };
            cbo_Img_Ratio.Items.Clear();
            cbo_Img_Ratio.Items.AddRange(zoomStr);
            cbo_Img_Ratio.SelectedIndex = 7;
            // Index 7 is "70%"; removing the last character drops the "%", so "70" / 100 gives
            // m_Zoom = 0.7. The length comes from the combo text, which matches zoomStr[7] only
            // because the line above just selected index 7.
            m_Zoom = Convert.ToInt16(zoomStr[7].Remove(cbo_Img_Ratio.Text.Length - 1)) / 100.0f;
            lastZoom = m_Zoom;
            panel1.BackColor = Color.FromArgb(227, 239, 255);

            this.Text = "OCR " + Version;
        }

        /// <summary>
        /// Translates a UI string. With a language containing "en" it looks the Chinese text up in
        /// Language.DicLanguage; otherwise it returns the text unchanged. If the lookup throws, for
        /// example when the key is absent, the original text is returned.
        /// </summary>
        private string GetString(string str)
        {
            try
            {
                if (language.Contains("en"))
                {
                    return Language.DicLanguage[str];
                }
                else
                {
                    return str;
                }
            }
            catch
            {
                return str;
            }
        }

        public void SetImageSize(int width,int height)
        {
            ImageSize = new Size(width, height);

            // Start limits are one below the end limits, so a start coordinate can stay left of or
            // above an end coordinate; for 1280x960, StartX ≤ 1278 and EndX ≤ 1279.
            Int_StartX.MaxValue = width - 2;
            Int_EndX.MaxValue = width - 1;
            Int_StartY.MaxValue = height - 2;
            Int_EndY.MaxValue = height - 1;
        }


        #region ===按钮状态设置====
        /// <summary>
        /// Shows one step button per text row (1 to 3) and labels the last row's Next button
        /// "Finish", so the last row page ends the edit. Any other count, such as the 0 passed by
        /// CancelTaskEdit, is treated as one row.
        /// </summary>
        private void SetButtonState(int count)
        {
            switch (count)
            {
                case 1:
                    Btn_Line1Set.Visible = true;
                    Btn_LIne2Set.Visible = false;
                    Btn_Line3Set.Visible = false;
                    Ps_TaskSteps.Refresh();
                    Btn_Next1.Text = GetString("完成");
                    break;
                case 2:
                    Btn_Line1Set.Visible = true;
                    Btn_LIne2Set.Visible = true;
                    Btn_Line3Set.Visible = false;
                    Ps_TaskSteps.Refresh();
                    Btn_Next1.Text = GetString("下一步");
                    Btn_Next2.Text = GetString("完成");
                    break;
                case 3:

                    Btn_Line1Set.Visible = true;
                    Btn_LIne2Set.Visible = true;
                    Btn_Line3Set.Visible = true;
                    Ps_TaskSteps.Refresh();
                    Btn_Next1.Text = GetString("下一步");
                    Btn_Next2.Text = GetString("下一步");
                    Btn_Next3.Text = GetString("完成");
                    break;
                default:
                    Btn_Line1Set.Visible = true;
                    Btn_LIne2Set.Visible = false;
                    Btn_Line3Set.Visible = false;
                    Ps_TaskSteps.Refresh();
                    Btn_Next1.Text = GetString("完成");
                    break;
            }
        }

        #endregion


        #region ==返回下一步处理===
        /// <summary>
        /// Leaves the common settings page. When area selection is on, the area must be at least 20
        /// pixels in each direction, e.g. StartX 100 and EndX 115 gives 15 and is rejected. The row
        /// count then sets the step buttons before moving to row page 1.
        /// </summary>
        private void Btn_Next0_Click(object sender, EventArgs e)
        {
            int lineNum;
            if (ck_isSelectArea.Checked)
            {
                const int areaLimit = 20;
                if (Int_EndX.Value - Int_StartX.Value < areaLimit || (Int_EndY.Value - Int_StartY.Value < areaLimit))
                {
                    ShowMsgBox("选定区域非法,右边界-左边界 以及 下边界-上边界 的值均不能小于20","提示");
                    return;
                }
            }
            lineNum = Int_LineCount.Value; //行数
            SetButtonState(lineNum); //设置按钮状态
            TabPageJump(1);
        }


        /// <summary>
        /// Clamps the row 1 ranges so a maximum is never below its minimum (min 30, max 20 makes
        /// max 30). With one row this ends the edit; otherwise it goes to row page 2.
        /// </summary>
        private void Btn_Next1_Click(object sender, EventArgs e)
        {
            int Num = Int_LineCount.Value;
            if (int_RowMaxHeight1.Value < int_RowMinHeight1.Value)
            {
                int_RowMaxHeight1.Value = int_RowMinHeight1.Value;
            }
            if (int_CharsMaxCgap1.Value < int_CharsMinCgap1.Value)
            {
                int_CharsMaxCgap1.Value = int_CharsMinCgap1.Value;
            }

            if (Num == 1)
            {
                FinshTaskEdit();
            }
            else
            {
                TabPageJump(2);
            }
        }

        /// <summary>
        /// Drops the current edit without writing UI values back: returns to page 0, resets the row
        /// count and progress bars, and unlocks the tree.
        /// </summary>
        private void CancelTaskEdit()
        {
            isEditTask = false; //任务编辑显示
            TabPageJump(0); //为第一页

            Int_LineCount.Value = 1; //行数设置为1   
            SetButtonState(0); //按钮状态设置
            Gp_TaskEdit.Enabled = false;

            //进度条恢复
            Btn_TaskCommonSet.Value = 0;
            Btn_Line1Set.Value = 0;
            Btn_LIne2Set.Value = 0;
            Btn_Line3Set.Value = 0;
            Gp_Treeview.Enabled = true; //恢复
        }

        //============编辑完成============
        private void FinshTaskEdit()
        {
            // The order below matters: the angle is converted before UI2DataClass copies the UI
            // into the data object, and the tree is rebuilt from that data. editTaskIndex and
            // rowUpdateIndex are cleared only after these calls have run.
            isEditTask = false; //编辑标志
            lab_Tips.Visible = false;
            ShowMsgBox("编辑完成", "提示");
            SetTsButtonState(true);  //菜单栏
            TabPageJump(0); //为第一页

            SetButtonState(1); //按钮状态设置
            Gp_TaskEdit.Enabled = false;

            //进度条恢复
            Btn_TaskCommonSet.Value = 0;
            Btn_Line1Set.Value = 0;
            Btn_LIne2Set.Value = 0;
            Btn_Line3Set.Value = 0;
            Gp_Treeview.Enabled = true; //恢复
            Gp_TaskEdit.Text = GetString("OCR配置");

            AngleConvrt(); //角度值转换
            UI2DataClass(); //UI数值设置到类

            UpdateTreeview();

            Int_LineCount.Value = 1;
            editTaskIndex = -1;
            rowUpdateIndex = 0;
            rectMode = RectMode.none;

            lab_state_Info.Text = LogTag() + "Edit Finish";
        }


        /// <summary>
        /// Prefix for status messages, e.g. "[14:05:09] ".
        /// </summary>
        private String LogTag()
        {
            return $"[{DateTime.Now:HH:mm:ss}] ";
        }

        /// <summary>
        /// Toolbar actions are disabled when a create or edit starts and enabled again by
        /// FinshTaskEdit, so they cannot act on a task while it is in the editor.
        /// </summary>
        private void SetTsButtonState(bool enable)
        {
            ts_OCR_Copy.Enabled = enable;
            ts_OCR_Debug.Enabled = enable;
            ts_OCR_Open.Enabled = enable;
            ts_OCR_Paste.Enabled = enable;
            ts_OCR_Query.Enabled = enable;
            ts_OCR_Save.Enabled = enable;
            ts_OCR_Send.Enabled = enable;
        }

        /// <summary>
        /// Same clamping as the row 1 handler, for row 2; with two rows this ends the edit,
        /// otherwise it goes to row page 3.
        /// </summary>
        private void Btn_Next2_Click(object sender, EventArgs e)
        {
            int Num = Int_LineCount.Value;
            if (int_RowMaxHeight2.Value < int_RowMinHeight2.Value)
            {
                int_RowMaxHeight2.Value = int_RowMinHeight2.Value;
            }
            if (int_CharsMaxCgap2.Value < int_CharsMinCgap2.Value)
            {
                int_CharsMaxCgap2.Value = int_CharsMinCgap2.Value;
            }
            if (Num == 2)
            {
                FinshTaskEdit();
            }
            else
            {
                TabPageJump(3);
            }
        }

        /// <summary>
        /// Switches page and resets rectangle drawing (rectMode, rowUpdateIndex) so a rectangle
        /// started on one row page does not carry over to another. Progress values follow the page:
        /// steps before it read 100, the current step 50 and later steps 0; e.g. page 2 gives
        /// common 100, row 1 100, row 2 50, row 3 0.
        /// </summary>
        private void TabPageJump(int index)
        {
            tabControl1.SelectedTabIndex = index;
            rectMode = RectMode.none;
            pictureBox2.Invalidate();
            rowUpdateIndex = 0;

            lab_state_Info.Text = LogTag() + "Edit Page " + index;

            switch (index)
            {
                case 0:
                    Btn_TaskCommonSet.Value = 50;
                    Btn_Line1Set.Value = 0;
                    Btn_LIne2Set.Value = 0;
                    Btn_Line3Set.Value = 0;
                    break;
                case 1:
                    Btn_TaskCommonSet.Value = 100;
                    Btn_Line1Set.Value = 50;
                    Btn_LIne2Set.Value = 0;
                    Btn_Line3Set.Value = 0;
                    break;
                case 2:
                    Btn_TaskCommonSet.Value = 100;
                    Btn_Line1Set.Value = 100;
                    Btn_LIne2Set.Value = 50;
                    Btn_Line3Set.Value = 0;
                    break;
                case 3:
                    Btn_TaskCommonSet.Value = 100;
                    Btn_Line1Set.Value = 100;
                    Btn_LIne2Set.Value = 100;
                    Btn_Line3Set.Value = 50;
                    break;

                default:
                    Btn_TaskCommonSet.Value = 50;
                    Btn_Line1Set.Value = 0;
                    Btn_LIne2Set.Value = 0;
                    Btn_Line3Set.Value = 0;
                    break;
            }
        }
        /// <summary>
        /// Row 3 is the last possible page, so with three rows this ends the edit; any other count
        /// returns to page 0.
        /// </summary>
        private void Btn_Next3_Click(object sender, EventArgs e)
        {
            int Num = Int_LineCount.Value;
            if (int_RowMaxHeight3.Value < int_RowMinHeight3.Value)
            {
                int_RowMaxHeight3.Value = int_RowMinHeight3.Value;
            }
            if (int_CharsMaxCgap3.Value < int_CharsMinCgap3.Value)
            {
                int_CharsMaxCgap3.Value = int_CharsMinCgap3.Value;
            }
            if (Num == 3)
            {
                FinshTaskEdit();
            }
            else
            {
                TabPageJump(0);
            }
        }
        private void Btn_Return3_Click(object sender, EventArgs e)
        {
            TabPageJump(2);
        }
        private void Btn_Return2_Click(object sender, EventArgs e)
        {
            TabPageJump(1);
        }
        private void Btn_Return1_Click(object sender, EventArgs e)
        {
            TabPageJump(0);
        }


        private void ck_isSelectArea_CheckedChanged(object sender, EventArgs e)
        {
            panel_Area.Enabled = ck_isSelectArea.Checked;
        }
        private void ck_IsOffSet_CheckedChanged(object sender, EventArgs e)
        {
            panel_Offset.Enabled = ck_IsOffSet.Checked;
        }



        #endregion
      
        //控制角度相关控件的可用性
        private void ck_Row1Angle_CheckedChanged(object sender, EventArgs e)
        {
            // Row 1's angle option controls rows 2 and 3: checking it enables and checks both, and
            // unchecking disables and clears both, so the later rows cannot turn on angle handling
            // alone.
            if (ck_Row1Angle.Checked)
            {
                ck_Row2Angle.Enabled = true;
                ck_Row3Angle.Enabled = true;
                ck_Row2Angle.Checked = true;
                ck_Row3Angle.Checked = true;
            }
            else
            {
                ck_Row2Angle.Enabled = false;
                ck_Row3Angle.Enabled = false;
                ck_Row2Angle.Checked = false;
                ck_Row3Angle.Checked = false;
            }
        }

        #region ==Treeview操作==
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only level-0 nodes are tasks; selecting a child node disables the task buttons so
            // they cannot act on a row node.
            if (e.Node.Level == 0)
            {
                Btn_TreeEdit.Enabled = true;
                btn_TreeDel.Enabled = true;
                btn_TreeDown.Enabled = true;
                btn_TreeUp.Enabled = true;
                lab_state_Info.Text = LogTag() + e.Node.Text + "Selected";
            }
            else
            {
                Btn_TreeEdit.Enabled = false;
                btn_TreeDel.Enabled = false;
                btn_TreeDown.Enabled = false;
                btn_TreeUp.Enabled = false;
            }
        }

        /// <summary>
        /// Adds a top-level node and returns its text. The number is the node count plus one, so
        /// with two nodes "任务" becomes "任务3". Nodes whose name does not start with "Row" are drawn
        /// in blue.
        /// </summary>
        private String CreateParentNode(String nodeName, String nodeText, String toolTip)
        {

            TreeNode tNode = new TreeNode
            {
                Name = nodeName,
                Text = nodeText + (treeView1.Nodes.Count + 1),
                ToolTipText = toolTip
            };
            if (!tNode.Name.StartsWith("Row"))
            {
                tNode.ForeColor = Color.Blue;
            }
            treeView1.Nodes.Add(tNode);
            return tNode.Text;
        }

        private void btn_TreeCreate_Click(object sender, EventArgs e)
        {
            // At most eight tasks are allowed.
            if (metaOcrSetDatas.Count >= 8)
            {
                ShowMsgBox("最多八个任务","提示");
                return;
            }
            // If an edit is already open, this only brings the editor back and does not create a
            // second task.
            if (isEditTask) //标志位
            {
                Gp_TaskEdit.Enabled = true;
                isEditTask = true;
                Gp_Treeview.Enabled = false;
                return;
            }
            Gp_TaskEdit.Enabled = true;
            isEditTask = true;
            lab_Tips.Visible = true;
            SetTsButtonState(false);
            Gp_Treeview.Enabled = false;
            metaOcrSetData = new MetaOcrSetData();
            // The data object is added to the list at the same time as its tree node, which keeps
            // list index and node index equal for the edit, delete and move handlers.
            metaOcrSetDatas.Add(metaOcrSetData);

            taskNum += 1;
            String nodeText = CreateParentNode("Task" + taskNum,GetString("任务"), "Task");
            Gp_TaskEdit.Text = GetString("OCR配置") + "-" + nodeText;
            editTaskIndex = metaOcrSetDatas.Count - 1;
            LoadTask2UI(metaOcrSetData);

            lab_state_Info.Text = LogTag() + "Create " + nodeText + "";
        }

        private void Btn_TreeEdit_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            if (node != null && node.Level == 0)
            {
                if (isEditTask)
                {
                    Gp_TaskEdit.Enabled = true;
                    isEditTask = true;
                    Gp_Treeview.Enabled = false;
                    return;
                }
                Gp_TaskEdit.Enabled = true;
                isEditTask = true;
                lab_Tips.Visible = true;
                SetTsButtonState(false);
                Gp_Treeview.Enabled = false;
                // The editor works on a fresh object filled from the stored task's current rule
                // string, not on the stored object itself.
                metaOcrSetData = new MetaOcrSetData();
                editTaskIndex = node.Index;
                metaOcrSetData.SetValueByRule(metaOcrSetDatas[editTaskIndex].GetCurrentRule());
                Gp_TaskEdit.Text = GetString("OCR配置") + "-" + node.Text;
                LoadTask2UI(metaOcrSetData); //加载参数到UI
                lab_state_Info.Text = LogTag() + "Edit " + node.Text; ;
            }
            else
            {
                ShowMsgBox("请先选中任务","提示");
                return;
            }
        }

        private void btn_TreeDel_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            if (node != null && node.Level == 0)
            {
                // The node's index is the list index; the tree is rebuilt from the list
                // afterwards, not patched.
                metaOcrSetDatas.RemoveAt(node.Index);
                ReloadTreeview();
                lab_state_Info.Text = LogTag() + "Task Delete";
            }
            else
            {
                ShowMsgBox("请先选中任务", "提示");
                return;
            }
        }

        private void btl_TreeDelAll_Click(object sender, EventArgs e)
        {
            // The list and the tree are cleared together so their indexes stay matched; taskNum is
            // left as it is.
            metaOcrSetDatas.Clear();
            treeView1.Nodes.Clear();
            lab_state_Info.Text = LogTag() + "Task Clear";
        }

        private void btn_TreeUp_Click(object sender, EventArgs e)
        {
            MovUp(treeView1.SelectedNode);
        }

        private void btn_TreeDown_Click(object sender, EventArgs e)
        {
            MovDown(treeView1.SelectedNode);
        }

        private void MovUp(TreeNode objNode)
        {
            if (objNode == null)
            {
                ShowMsgBox("请先选中任务", "提示");
                return;
            }
            else
            {
                if (objNode.Level != 0)
                {
                    ShowMsgBox("请先选中任务", "提示");
                    return;
                }
                else
                {
                    if (objNode.Index == 0)
                    {
                        return;
                    }

                    if (objNode.Index != 0)
                    {
                        if (objNode.Level == 0)
                        {
                            // Swaps the task with the one above it. For [A,B,C] with B at index 1:
                            // Insert(0, B) gives [B,A,B,C], and RemoveAt(2) removes the old B,
                            // giving [B,A,C]. objNode.Index still reads 1 here because the tree
                            // changes only in ReloadTreeview.
                            metaOcrSetDatas.Insert(objNode.Index - 1, metaOcrSetDatas[objNode.Index]);
                            metaOcrSetDatas.RemoveAt(objNode.Index + 1);
                            ReloadTreeview(); //重新加载
                            lab_state_Info.Text = LogTag() + "Task Move Up";
                        }
                    }
                }
            }
        }

        #endregion;
    }
}
