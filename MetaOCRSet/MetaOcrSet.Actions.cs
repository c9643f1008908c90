/*
 * Part of the OCR rule editor form that manages tasks and their rule code. Settings flow from the
 * form's controls into metaOcrSetData through UI2DataClass, are stored into
 * metaOcrSetDatas[editTaskIndex], and flow back into the controls through LoadTask2UI. Each task's
 * tree is rebuilt by splitting its GetCurrentRule string into coded items and grouping them as
 * general or per-row settings. CreateRule over metaOcrSetDatas fills _rulesCode, which is then
 * saved as Base64 text in an .OTS file or sent to a device through SendAndReceive. The angle
 * helpers convert between a centre-and-range view and a min/max view, rows 2 and 3 being relative
 * to row 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;

namespace MetaOCRSet
{
    public partial class MetaOcrSet : Form
    {
        /// <summary>
        /// Moves a top-level task one place down. It copies the task to index+2, after its lower
        /// neighbour, and then removes the original, which is still at its old index. The tree is
        /// rebuilt from metaOcrSetDatas, so the list order is the task order.
        /// </summary>
        private void MovDown(TreeNode objNode) 
        {
            // A null selection and a selected child node both fall through to the else branch and
            // show the prompt. Only root (task) nodes can be moved.
            if (objNode != null && objNode.Level == 0)
            {
                // The last task has nothing below it, so it is left alone. Worked example with
                // tasks [A,B,C] and A selected: Insert at 2 gives [A,B,A,C], and RemoveAt(0) gives
                // [B,A,C]. For B at index 1, Insert at 3 equals Count, which List allows as an
                // append.
                if (objNode.Level == 0 && objNode.Index != treeView1.Nodes.Count - 1)
                {
                    metaOcrSetDatas.Insert(objNode.Index + 2, metaOcrSetDatas[objNode.Index]);
                    metaOcrSetDatas.RemoveAt(objNode.Index);
                    // The whole tree is recreated, so objNode no longer belongs to treeView1 after
                    // this call.
                    ReloadTreeview();
                    lab_state_Info.Text = LogTag() + "Task Move Down";
                }
            }
            else 
            {
                ShowMsgBox.Invoke("请先选中任务","提示");            
            }
        }
        /// <summary>
        /// Refreshes only the task node at editTaskIndex, using the edited metaOcrSetData rather
        /// than the stored list entry. That node must already exist in treeView1.
        /// </summary>
        private void UpdateTreeview() 
        {
            // Group nodes that got no settings are left out, and if every group is empty a single
            // "Tips" placeholder is added instead.
            List<TreeNode> NodeList = GetTreenode(metaOcrSetData);
            treeView1.Nodes[editTaskIndex].Nodes.Clear();
            foreach (var node in NodeList)
            {
                if (node.Nodes.Count > 0)
                {
                    treeView1.Nodes[editTaskIndex].Nodes.Add(node);
                }
            }
            if (treeView1.Nodes[editTaskIndex].Nodes.Count < 1)
            {
                TreeNode node = new TreeNode();
                node.Name = "Tips";
                node.Text = GetString("无设置，所有设置默认");
                treeView1.Nodes[editTaskIndex].Nodes.Add(node);
            }
            treeView1.Nodes[editTaskIndex].ExpandAll();
        }

        /// <summary>
        /// Builds four fixed group nodes: index 0 for general settings and indexes 1–3 for rows
        /// 1–3. AddTreeNode can then address a group directly by the digit taken from the rule
        /// item.
        /// </summary>
        private List<TreeNode> GetTreenode(MetaOcrSetData data)
        {
            List<TreeNode> treeNodes = new List<TreeNode>(3) { };
            TreeNode node0 = new TreeNode();
            node0.Name = "Row0";
            node0.Text = GetString("通用设置");
            treeNodes.Add(node0);
            TreeNode node1 = new TreeNode();
            node1.Name = "Row1";
            node1.Text = GetString("第1行设置");
            treeNodes.Add(node1);
            TreeNode node2 = new TreeNode();
            node2.Name = "Row2";
            node2.Text = GetString("第2行设置");
            treeNodes.Add(node2);
            TreeNode node3 = new TreeNode();
            node3.Name = "Row3";
            node3.Text = GetString("第3行设置");
            treeNodes.Add(node3);
            // Items are separated by ';'. Empty entries are dropped, so a trailing separator adds
            // nothing.
            string[] ruleItems = data.GetCurrentRule().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < ruleItems.Length; i++)
            {
                // The first three characters are the setting code. An item shorter than three
                // characters makes Substring throw, and unknown codes are skipped.
                switch (ruleItems[i].Substring(0, 3))
                {
                    case "TRC":
                        // For TRC the shown value starts at the fifth character. The codes below
                        // it that are fixed to group "0" take everything after the three-letter
                        // code.
                        AddTreeNode("TRC",GetString("字符行数"),"0",ruleItems[i].Substring(4),treeNodes);
                        break;
                    case "LTP":
                        AddTreeNode("LTP",GetString("定位方式"), "0", ruleItems[i].Substring(3), treeNodes);
                        break;
                    case "TXS":
                        AddTreeNode("TXS", GetString("任务区域X1"), "0", ruleItems[i].Substring(3), treeNodes);
                        break;
                    case "TXE":
                        AddTreeNode("TXE", GetString("任务区域X2"), "0", ruleItems[i].Substring(3), treeNodes);
                        break;
                    case "TYS":
                        AddTreeNode("TYS", GetString("任务区域Y1"), "0", ruleItems[i].Substring(3), treeNodes);
                        break;
                    case "TYE":
                        AddTreeNode("TYE", GetString("任务区域Y2"), "0", ruleItems[i].Substring(3), treeNodes);
                        break;
                    case "TOX":
                        AddTreeNode("TOX", GetString("偏移X"), "0", ruleItems[i].Substring(3), treeNodes);
                        break;
                    case "TOY":
                        AddTreeNode("TOY", GetString("偏移Y"), "0", ruleItems[i].Substring(3), treeNodes);
                        break;
                    case "TOA":
                        AddTreeNode("TOA", GetString("偏移角度"), "0", ruleItems[i].Substring(3), treeNodes);
                        break;
                    case "ANI":
                        // Row-specific codes carry the target group digit at index 3 and the value
                        // after it. Worked example: "CHC112" becomes the node "…: 12" under the
                        // row 1 group.
                        AddTreeNode("ANI", GetString("角度最小值"), ruleItems[i].Substring(3,1), ruleItems[i].Substring(4), treeNodes);
                        break;
                    case "ANA":
                        AddTreeNode("ANA", GetString("角度最大值"), ruleItems[i].Substring(3,1), ruleItems[i].Substring(4), treeNodes);
                        break;
                    case "CHC":
                        AddTreeNode("CHC", GetString("字符数量"), ruleItems[i].Substring(3,1), ruleItems[i].Substring(4), treeNodes);
                        break;
                    case "INO":
                        AddTreeNode("INO", GetString("行序号"), ruleItems[i].Substring(3, 1), ruleItems[i].Substring(4), treeNodes);
                        break;
                    case "BGT":
                        // A value of "1" selects the first background label. Any other value,
                        // including "0", selects the second.
                        AddTreeNode("BGT", GetString("背景模式"), ruleItems[i].Substring(3, 1), ruleItems[i].Substring(4) == "1" ? GetString("白底黑字") : GetString("黑底白字"), treeNodes);
                        break;
                    case "HEI":
                        AddTreeNode("HEI", GetString("字符最小高度"), ruleItems[i].Substring(3, 1), ruleItems[i].Substring(4), treeNodes);
                        break;
                    case "HEA":
                        AddTreeNode("HEA", GetString("字符最大高度"), ruleItems[i].Substring(3, 1), ruleItems[i].Substring(4), treeNodes);
                        break;
                    case "CGI":
                        AddTreeNode("CGI", GetString("字符最小间隔"), ruleItems[i].Substring(3, 1), ruleItems[i].Substring(4), treeNodes);
                        break;
                    case "CGA":
                        AddTreeNode("CGA", GetString("字符最大间隔"), ruleItems[i].Substring(3, 1), ruleItems[i].Substring(4), treeNodes);
                        break;
                    case "CDS":
                        // CDS has no inline value. The overload taking the data object lists that
                        // row's character-match entries as child nodes.
                        AddTreeNode("CDS", GetString("字符匹配"), ruleItems[i].Substring(3, 1), data, treeNodes);
                        break;
                    default:
                        break;
                }            
            }
            return treeNodes;
        }
        /// <summary>
        /// Places a "label: value" node under the group chosen by addIndex. Any addIndex outside
        /// "0"–"3" builds the node but silently drops it.
        /// </summary>
        private void AddTreeNode(string name, string showText,string addIndex,string value,List<TreeNode> treeNodes)
        {
            TreeNode node = new TreeNode();
            node.Name = name;
            node.Text = showText + ": " + value;
            // The string digit maps one-to-one onto the four list positions created in
            // GetTreenode.
            switch(addIndex)
            {
                case "0":
                     treeNodes[0].Nodes.Add(node);
                     break;
                case "1": 
                     treeNodes[1].Nodes.Add(node);
                     break;
                case "2":
                     treeNodes[2].Nodes.Add(node);
                     break;
                case "3":
                     treeNodes[3].Nodes.Add(node);
                     break;
                default:
                     break;            
            }
        }
        /// <summary>
        /// The node text ends with the number of match entries, and each entry becomes a child
        /// node.
        /// </summary>
        private void AddTreeNode(string name, string showText, string addIndex,MetaOcrSetData data, List<TreeNode> treeNodes)
        {
            TreeNode node = new TreeNode();
            node.Name = name;
            // int.Parse throws on a non-digit addIndex. Index 0 reaches the default case in
            // GetCharsSelectlistShowTextList and yields an empty list, giving a count of 0.
            List<string> showlist = GetCharsSelectlistShowTextList(data, int.Parse(addIndex));
            node.Text = showText + ": " + showlist.Count.ToString();
            foreach (var subtext in showlist)
            {
                TreeNode subNode = new TreeNode();
                subNode.Name = "name";
                subNode.Text = subtext;
                node.Nodes.Add(subNode);
            }
            switch (addIndex)
            {
                case "0":
                    treeNodes[0].Nodes.Add(node);
                    break;
                case "1":
                    treeNodes[1].Nodes.Add(node);
                    break;
                case "2":
                    treeNodes[2].Nodes.Add(node);
                    break;
                case "3":
                    treeNodes[3].Nodes.Add(node);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Discards every node and rebuilds one root per entry of metaOcrSetDatas. Tree order
        /// therefore always equals list order, which MovDown relies on.
        /// </summary>
        private void ReloadTreeview() 
        {
            treeView1.Nodes.Clear();
            // taskNum restarts at 0, so the tasks are renumbered Task1..TaskN each time regardless
            // of earlier names.
            taskNum = 0;
            for (int i = 0; i < metaOcrSetDatas.Count; i++)
            {
                taskNum++;
                CreateParentNode("Task" + taskNum.ToString(), GetString("任务"), "Task");
                List<TreeNode> NodeList = GetTreenode(metaOcrSetDatas[i]);
                foreach (var node in NodeList)
                {
                    if (node.Nodes.Count > 0)
                    {
                        // Nodes[i] is used right after CreateParentNode, so the i-th call must
                        // have added the i-th root node.
                        treeView1.Nodes[i].Nodes.Add(node);
                    }
                }
                // A task whose rule produced no grouped settings still gets a visible child, the
                // placeholder, so every root has at least one child.
                if (treeView1.Nodes[i].Nodes.Count < 1)
                {
                    TreeNode node = new TreeNode();
                    node.Name = "Tips";
                    node.Text = GetString("无设置，所有设置默认");
                    treeView1.Nodes[i].Nodes.Add(node);
                }
            }
            // ExpandAll is skipped when the list is empty.
            if (treeView1.Nodes.Count > 0)
            {
                treeView1.ExpandAll();
            }
        }
        /// <summary>
        /// Fills the min/max angle controls from the centre and range controls. Row 1 keeps its
        /// absolute angle, and rows 2 and 3 are stored relative to row 1.
        /// </summary>
        private void AngleConvrt()
        {
            int refAngle = this.int_Row1Angle.Value;
            int min;
            int max;
            int angle = this.int_Row1Angle.Value;
            int range = this.int_Row1AngleRange.Value;
            // Ranges of 5 or less count as 0. This pairs with AngleReConvrt, which never writes a
            // range below 5, so a zero range round-trips as 5 on screen.
            range = range <= 5 ? 0 : range;

            AngleRange2MinMax(angle, range, out min, out max);
            int_MinRowAngle1.Value = min;
            int_MaxRowAngle1.Value = max;
            //row2
            angle = this.int_Row2Angle.Value;
            range = this.int_Row2AngleRange.Value;
            range = range <= 5 ? 0 : range;
            // Worked example: row 1 at 30 and row 2 at 10 give (10−30)%360 = −20, which is shifted
            // to 340. C# % keeps the dividend's sign, so the correction below is needed.
            angle = (angle - refAngle) % 360;
            if (angle < 0)
            {
                angle = 360 + angle;
            }
            AngleRange2MinMax(angle, range, out min, out max);
            int_MinRowAngle2.Value = min;
            int_MaxRowAngle2.Value = max;
            //row3
            angle = this.int_Row3Angle.Value;
            range = this.int_Row3AngleRange.Value;
            range = range <= 5 ? 0 : range;
            angle = (angle - refAngle) % 360;
            if (angle < 0)
            {
                angle = 360 + angle;
            }
            AngleRange2MinMax(angle, range, out min, out max);
            int_MinRowAngle3.Value = min;
            int_MaxRowAngle3.Value = max;
        }
        /// <summary>
        /// Inverse of AngleConvrt. Centre and range are recovered from the min/max controls, and
        /// row 2 and 3 centres are turned back into absolute angles using row 1's centre.
        /// </summary>
        private void AngleReConvrt()
        {
            int refAngle;
            int max = this.int_MaxRowAngle1.Value;
            int min = this.int_MinRowAngle1.Value;
            int angle;
            int range;
            AngleMinMax2Range(min, max, out angle, out range);
            this.int_Row1Angle.Value = angle;
            // Ranges below 5 are shown as 5, the lowest value this screen uses.
            this.int_Row1AngleRange.Value = range >= 5 ? range : 5;
            refAngle = angle;
            //row2
            max = this.int_MaxRowAngle2.Value;
            min = this.int_MinRowAngle2.Value;
            AngleMinMax2Range(min, max, out angle, out range);
            // Worked example: row 1 at 30 and a relative row 2 of 340 give (30+340)%360 = 10,
            // undoing the subtraction in AngleConvrt.
            angle = GetAbsoluteAngle(refAngle, angle);
            this.int_Row2Angle.Value = angle;
            this.int_Row2AngleRange.Value = range >= 5 ? range : 5;
            //row3
            max = this.int_MaxRowAngle3.Value;
            min = this.int_MinRowAngle3.Value;
            AngleMinMax2Range(min, max, out angle, out range);
            angle = GetAbsoluteAngle(refAngle, angle);
            this.int_Row3Angle.Value = angle;
            this.int_Row3AngleRange.Value = range >= 5 ? range : 5;
        }
        /// <summary>
        /// Adds the offset and wraps the sum into [0, 360). For example, 350 + 20 gives 10, and 10
        /// + (−30) gives −20, which becomes 340.
        /// </summary>
        private int GetAbsoluteAngle(int refAngle,int relativeAngle)
        {
            int absoluteAngle = (refAngle + relativeAngle) % 360;
            if (absoluteAngle < 0)
            {
                absoluteAngle = 360 + absoluteAngle;
            }
            return absoluteAngle;
        }
        /// <summary>
        /// Integer division rounds odd spans down. For example, min 10 and max 25 give range 7 and
        /// centre 17.
        /// </summary>
        private void AngleMinMax2Range(int minAngle,int maxAngle,out int angle,out int range)
        {
            // The span is folded modulo 180, so the range is always 0–89. Worked example: min −15
            // and max 5 give span 20, range 10, and centre (−15+10)%360 = −5, which becomes 355.
            range = (Math.Abs(maxAngle - minAngle) % 180) / 2;
            angle = (minAngle + range) % 360;
            if (angle < 0)
            {
                angle = 360 + angle;
            }
        }
        /// <summary>
        /// Produces min/max around a centre that is normalised to [0, 360), with the range folded
        /// to 0–179 and made non-negative. For example, range 200 becomes 20.
        /// </summary>
        private void AngleRange2MinMax(int angle, int range ,out int minAngle,out int maxAngle)
        {
            int ang = angle % 360;
            // C# % keeps the sign, so the two lines below fix negative results: range −10 becomes
            // 10, and angle −20 becomes 340.
            int ran = range % 180;
            ran = ran < 0 ? -1 * ran : ran;
            ang = ang < 0 ? 360 + ang : ang;
            // When the window crosses 0, min is left negative. For example, centre 5 and range 10
            // give min −5 and max 15.
            int max = ang + ran;
            int min = ang - ran;
            //可能计算后超本身、加小于360，减大于0
            if (max <= 360)
            {
                minAngle = min;
                maxAngle = max;
            }
            else
            {
                // When the window crosses 360, max wraps past zero and min is shifted down. Worked
                // example: centre 355 and range 10 give max 365 → 5 and min 345 → −15, the pair
                // AngleMinMax2Range maps back to 355 and 10.
                maxAngle = max % 360;
                minAngle = min - 360;
            }
        }
        //界面数据转换类数据
        private void UI2DataClass()
        {
            // Copies every control into metaOcrSetData and then replaces the list entry for
            // editTaskIndex, so this must run before anything reads metaOcrSetDatas for the task
            // being edited.
            metaOcrSetData.RowsCount = this.Int_LineCount.Value;
            // The area check box decides both the stored coordinates and the location-type combo.
            // An unchecked box stores −1 for all four coordinates.
            if (this.ck_isSelectArea.Checked)
            {
                metaOcrSetData.StartX = Int_StartX.Value;
                metaOcrSetData.StartY = Int_StartY.Value;
                metaOcrSetData.EndX = Int_EndX.Value;
                metaOcrSetData.EndY = Int_EndY.Value;
                cmb_locType.SelectedIndex = 1;
            }
            else
            {
                metaOcrSetData.StartX = -1;
                metaOcrSetData.StartY = -1;
                metaOcrSetData.EndX = -1;
                metaOcrSetData.EndY = -1;
                cmb_locType.SelectedIndex = 0;
            }
            // The combo index was forced just above, so LocType becomes 0 with an area and −1
            // without. LoadTask2UI reverses this with LocType + 1.
            metaOcrSetData.LocType = cmb_locType.SelectedIndex - 1;  
            if (this.ck_IsOffSet.Checked)
            {
                metaOcrSetData.OffsetX = this.int_OffsetX.Value;
                metaOcrSetData.OffsetY = this.int_OffsetY.Value;
            }
            else
            {
                metaOcrSetData.OffsetX = -1;
                metaOcrSetData.OffsetY = -1;
            }
            this.int_OffsetAngle.Value = metaOcrSetData.OffsetAngle;

            metaOcrSetData.CharsCount1 = this.int_CharsCount1.Value;
            metaOcrSetData.CharsMaxCgap1 = this.int_CharsMaxCgap1.Value;
            metaOcrSetData.CharsMinCgap1 = this.int_CharsMinCgap1.Value;
            // An unchecked height box stores 0 for both heights. LoadTask2UI reads any stored
            // maximum below the control's MinValue as unchecked.
            if (this.ck_Row1Height.Checked)
            {
                metaOcrSetData.RowMaxHeight1 = this.int_RowMaxHeight1.Value;
                metaOcrSetData.RowMinHeight1 = this.int_RowMinHeight1.Value;
            }
            else
            {
                metaOcrSetData.RowMaxHeight1 = 0;
                metaOcrSetData.RowMinHeight1 = 0;
            }
            metaOcrSetData.IsEnableRowAngle1 = this.ck_Row1Angle.Checked;
            metaOcrSetData.MaxRowAngle1 = this.int_MaxRowAngle1.Value;
            metaOcrSetData.MinRowAngle1 = this.int_MinRowAngle1.Value;
            metaOcrSetData.IndexORI1 = this.int_IndexORI1.Value;
            metaOcrSetData.BackgroundType1 = cmb_BackGroundType1.SelectedIndex;

            metaOcrSetData.CharsCount2 = this.int_CharsCount2.Value;
            metaOcrSetData.CharsMaxCgap2 = this.int_CharsMaxCgap2.Value;
            metaOcrSetData.CharsMinCgap2 = this.int_CharsMinCgap2.Value;
            if (this.ck_Row2Height.Checked)
            {
                metaOcrSetData.RowMaxHeight2 = this.int_RowMaxHeight2.Value;
                metaOcrSetData.RowMinHeight2 = this.int_RowMinHeight2.Value;
            }
            else 
            {
                metaOcrSetData.RowMaxHeight2 = 0;
                metaOcrSetData.RowMinHeight2 = 0;
            }
            metaOcrSetData.IsEnableRowAngle2 = this.ck_Row2Angle.Checked;
            metaOcrSetData.MaxRowAngle2 = this.int_MaxRowAngle2.Value;
            metaOcrSetData.MinRowAngle2 = this.int_MinRowAngle2.Value;
            metaOcrSetData.IndexORI2 = this.int_IndexORI2.Value;
            metaOcrSetData.BackgroundType2 = cmb_BackGroundType2.SelectedIndex;

            metaOcrSetData.CharsCount3 = this.int_CharsCount3.Value;
            metaOcrSetData.CharsMaxCgap3 = this.int_CharsMaxCgap3.Value;
            metaOcrSetData.CharsMinCgap3 = this.int_CharsMinCgap3.Value;
            if (this.ck_Row3Height.Checked)
            {
                metaOcrSetData.RowMaxHeight3 = this.int_RowMaxHeight3.Value;
                metaOcrSetData.RowMinHeight3 = this.int_RowMinHeight3.Value;
            }
            else 
            {
                metaOcrSetData.RowMaxHeight3 = 0;
                metaOcrSetData.RowMinHeight3 = 0;
            }
            metaOcrSetData.IsEnableRowAngle3 = this.ck_Row3Angle.Checked;
            metaOcrSetData.MaxRowAngle3 = this.int_MaxRowAngle3.Value;
            metaOcrSetData.MinRowAngle3 = this.int_MinRowAngle3.Value;
            metaOcrSetData.IndexORI3 = this.int_IndexORI3.Value;
            metaOcrSetData.BackgroundType3 = cmb_BackGroundType3.SelectedIndex;

            // The stored task is a new MetaOcrSetData rebuilt from the rule string, not the edited
            // object. Only what SetValueByRule reads back from GetCurrentRule reaches
            // metaOcrSetDatas.
            metaOcrSetDatas[editTaskIndex] = new MetaOcrSetData();
            metaOcrSetDatas[editTaskIndex].SetValueByRule(metaOcrSetData.GetCurrentRule());
        }
        //类数据加载到界面
        private void LoadTask2UI(MetaOcrSetData metaOcrSetData)
        {
            // Resets the drawing rectangle to (50,50), sized to a quarter of pictureBox2's width
            // and a tenth of its height. The angle is also reset whenever a task is loaded.
            if (pictureBox2 != null)
            {
                _rcRect = new RectangleF(50, 50, pictureBox2.Width / 4, pictureBox2.Height / 10);
            }
            _snAngle = 0;
            this.Int_LineCount.Value = metaOcrSetData.RowsCount;
            SetButtonState(Int_LineCount.Value);
            // Inverse of the mapping in UI2DataClass: LocType −1 selects index 0 and LocType 0
            // selects index 1.
            cmb_locType.SelectedIndex = metaOcrSetData.LocType + 1;
            this.ck_isSelectArea.Checked = metaOcrSetData.IsSelectArea();
            this.panel_Area.Enabled = this.ck_isSelectArea.Checked;
            Int_StartX.Value = metaOcrSetData.StartX;
            Int_StartY.Value = metaOcrSetData.StartY;
            Int_EndX.Value = metaOcrSetData.EndX;
            Int_EndY.Value = metaOcrSetData.EndY;
            this.ck_IsOffSet.Checked = metaOcrSetData.IsSelectOffset();
            this.panel_Offset.Enabled = this.ck_IsOffSet.Checked;
            this.int_OffsetX.Value = metaOcrSetData.OffsetX;
            this.int_OffsetY.Value = metaOcrSetData.OffsetY;
            this.int_OffsetAngle.Value = metaOcrSetData.OffsetAngle;

            //第一行
            ck_Row1Angle.Checked = metaOcrSetData.IsEnableRowAngle1;
            int_CharsCount1.Value = metaOcrSetData.CharsCount1;
            int_CharsMaxCgap1.Value = metaOcrSetData.CharsMaxCgap1;
            int_CharsMinCgap1.Value = metaOcrSetData.CharsMinCgap1;
            // A maximum height below the control minimum means heights were off. The box is
            // unchecked and both controls are parked at MinValue, because an out-of-range Value
            // would not be accepted.
            if (metaOcrSetData.RowMaxHeight1 < int_RowMaxHeight1.MinValue)
            {
                ck_Row1Height.Checked = false;
                int_RowMaxHeight1.Value = int_RowMaxHeight1.MinValue;
                int_RowMinHeight1.Value = int_RowMinHeight1.MinValue;
            }
            else 
            {
                ck_Row1Height.Checked = true;
                int_RowMaxHeight1.Value = metaOcrSetData.RowMaxHeight1;
                int_RowMinHeight1.Value = metaOcrSetData.RowMinHeight1;
            }
            int_MaxRowAngle1.Value = metaOcrSetData.MaxRowAngle1;
            int_MinRowAngle1.Value = metaOcrSetData.MinRowAngle1;
            int_IndexORI1.Value = metaOcrSetData.IndexORI1;
            cmb_BackGroundType1.SelectedIndex = metaOcrSetData.BackgroundType1;
            lab_CharsSelectlist1.Text = GetString("字符输出匹配：") + metaOcrSetData.CharsSelectList1.Count.ToString() + GetString("项");
            toolTip1.SetToolTip(lab_CharsSelectlist1, GetCharsSelectlistShowText(metaOcrSetData, 1));

            //第二行
            int_CharsCount2.Value = metaOcrSetData.CharsCount2;
            int_CharsMaxCgap2.Value = metaOcrSetData.CharsMaxCgap2;
            int_CharsMinCgap2.Value = metaOcrSetData.CharsMinCgap2;
            if (metaOcrSetData.RowMaxHeight2 < int_RowMaxHeight2.MinValue)
            {
                ck_Row2Height.Checked = false;
                int_RowMaxHeight2.Value = int_RowMaxHeight2.MinValue;
                int_RowMinHeight2.Value = int_RowMinHeight2.MinValue;
            }
            else 
            {
                ck_Row2Height.Checked = true;
                int_RowMaxHeight2.Value = metaOcrSetData.RowMaxHeight2;
                int_RowMinHeight2.Value = metaOcrSetData.RowMinHeight2;
            }
            int_MaxRowAngle2.Value = metaOcrSetData.MaxRowAngle2;
            int_MinRowAngle2.Value = metaOcrSetData.MinRowAngle2;
            int_IndexORI2.Value = metaOcrSetData.IndexORI2;
            cmb_BackGroundType2.SelectedIndex = metaOcrSetData.BackgroundType2;
            lab_CharsSelectlist2.Text = GetString("字符输出匹配：") + metaOcrSetData.CharsSelectList2.Count.ToString() + GetString("项");
            toolTip1.SetToolTip(lab_CharsSelectlist2, GetCharsSelectlistShowText(metaOcrSetData, 2));

            //第三行
            int_CharsCount3.Value = metaOcrSetData.CharsCount3;
            int_CharsMaxCgap3.Value = metaOcrSetData.CharsMaxCgap3;
            int_CharsMinCgap3.Value = metaOcrSetData.CharsMinCgap3;
            if (metaOcrSetData.RowMaxHeight3 < int_RowMaxHeight3.MinValue)
            {
                ck_Row3Height.Checked = false;
                int_RowMaxHeight3.Value = int_RowMaxHeight3.MinValue;
                int_RowMinHeight3.Value = int_RowMinHeight3.MinValue;
            }
            else
            {
                ck_Row3Height.Checked = true;
                int_RowMaxHeight3.Value = metaOcrSetData.RowMaxHeight3;
                int_RowMinHeight3.Value = metaOcrSetData.RowMinHeight3;
            }
            int_MaxRowAngle3.Value = metaOcrSetData.MaxRowAngle3;
            int_MinRowAngle3.Value = metaOcrSetData.MinRowAngle3;
            int_IndexORI3.Value = metaOcrSetData.IndexORI3;
            cmb_BackGroundType3.SelectedIndex = metaOcrSetData.BackgroundType3;
            lab_CharsSelectlist3.Text = GetString("字符输出匹配：") + metaOcrSetData.CharsSelectList3.Count.ToString() + GetString("项");
            toolTip1.SetToolTip(lab_CharsSelectlist3, GetCharsSelectlistShowText(metaOcrSetData, 3));

            // Must stay last, because it derives the centre and range controls from the min/max
            // values set above.
            AngleReConvrt();
        }
        /// <summary>
        /// Joins the entry texts with a trailing ';' after each one. An empty list gives "None".
        /// </summary>
        private string GetCharsSelectlistShowText(MetaOcrSetData setData,int index)
        {
            List<string> strs = GetCharsSelectlistShowTextList(setData, index);
            // Worked example: the entries "x" and "y" become "x;y;".
            if (strs.Count > 0)
            {
                string showText = "";
                foreach (var str in strs)
                {
                    showText += str + ";";
                }
                return showText;
            }
            else 
            {
                return "None";
            }       
        }
        /// <summary>
        /// Turns each stored entry into a readable line. An entry is laid out as a two-digit
        /// character index, a one-digit type, and an optional hex tail of extra characters.
        /// </summary>
        private List<string> GetCharsSelectlistShowTextList(MetaOcrSetData setData, int index)
        {
            List<string> result = new List<string>();
            List<string> charList = new List<string>();
            // Rows outside 1–3 return an empty list before any entry is parsed.
            switch (index)
            {
                case 1:
                    charList = setData.CharsSelectList1;
                    break;
                case 2:
                    charList = setData.CharsSelectList2;
                    break;
                case 3:
                    charList = setData.CharsSelectList3;
                    break;
                default:
                    return result;
            }
            foreach (var str in charList)
            {
                // The index is parsed as a number, so "05" is shown as 5. Entries shorter than
                // three characters or with non-digit fields make Substring or int.Parse throw.
                int charIndex = int.Parse(str.Substring(0, 2));
                string showText = GetString("字符") + charIndex.ToString() + ":";
                int type = int.Parse(str.Substring(2, 1));
                // The type acts as bit flags: 1 is digits, 2 is lowercase, and 4 is uppercase. For
                // example, 3 gives digits and lowercase, and 7 gives letters and digits. Values
                // above 7 add no label.
                switch (type)
                {
                    case 0:
                        showText += string.Empty;
                        break;
                    case 1: 
                        showText += GetString("数字");
                        break;
                    case 2:
                        showText += GetString("小写字母");
                        break;
                    case 3:
                        showText += GetString("数字") + ',' + GetString("小写字母");
                        break;
                    case 4:
                        showText += GetString("大写字母");
                        break;
                    case 5:
                        showText += GetString("大写字母") + ',' + GetString("数字");
                        break;
                    case 6:
                        showText += GetString("大写字母") + ',' + GetString("小写字母");
                        break;
                    case 7:
                        showText += GetString("字母") + ',' + GetString("数字");
                        break;
                }
                // When a hex tail is present, its characters are appended. The joining word is
                // used only when a type label precedes them.
                if (str.Length > 3)
                {
                    showText += (type == 0 ? "" : GetString("和")) + HexToString(str.Substring(3));
                }
                result.Add(showText);
            }
            return result;
        }
        /// <summary>
        /// Decodes pairs of hex digits into single-byte characters. A one-character string gives an
        /// empty result.
        /// </summary>
        private string HexToString(string strHex) 
        {
            string showText = "";
            if (strHex.Length > 1)
            {
                // Integer division drops a trailing odd digit: five digits decode as two
                // characters. A non-hex pair makes Convert.ToByte throw FormatException.
                string[] strlist = new string[strHex.Length / 2];
                byte[] bytes = new byte[strlist.Length];
                for (int i = 0; i < strlist.Length; i++)
                {
                    strlist[i] = strHex.Substring(i * 2, 2);
                    bytes[i] = Convert.ToByte(strlist[i],16);         
                    // Zero bytes are shown as spaces so the tooltip text is not cut off by a NUL
                    // character.
                    if (bytes[i] == 0x0)
                    {
                        bytes[i] = 0x20;
                    }
                }
                // Each byte is cast straight to char, so values map to U+0000–U+00FF with no
                // encoding applied.
                showText = bytes.Aggregate(showText, (current, t) => current + ((char)t).ToString());
            }
            return showText;
        }
        /// <summary>
        /// The dialog is given the row's list itself. After OK, the count and tooltip are re-read
        /// from metaOcrSetData.CharsSelectList1, and nothing is copied back from the dialog here.
        /// </summary>
        private void btn_CharsSelectlist1_Click(object sender, EventArgs e)
        {
            CharsListSet charsListSet = new CharsListSet(metaOcrSetData.CharsSelectList1);
            if (charsListSet.ShowDialog() == DialogResult.OK)
            {
                lab_CharsSelectlist1.Text = GetString("字符输出匹配：") + metaOcrSetData.CharsSelectList1.Count.ToString() + GetString("项");
                toolTip1.SetToolTip(lab_CharsSelectlist1, GetCharsSelectlistShowText(metaOcrSetData, 1));
            }
        }
        private void btn_CharsSelectList2_Click(object sender, EventArgs e)
        {
            CharsListSet charsListSet = new CharsListSet(metaOcrSetData.CharsSelectList2);
            if (charsListSet.ShowDialog() == DialogResult.OK)
            {
                lab_CharsSelectlist2.Text = GetString("字符输出匹配：") + metaOcrSetData.CharsSelectList2.Count.ToString() + GetString("项");
                toolTip1.SetToolTip(lab_CharsSelectlist2, GetCharsSelectlistShowText(metaOcrSetData, 2));
            }
        }
        private void btn_CharsSelectList3_Click(object sender, EventArgs e)
        {
            CharsListSet charsListSet = new CharsListSet(metaOcrSetData.CharsSelectList3);
            if (charsListSet.ShowDialog() == DialogResult.OK)
            {
                lab_CharsSelectlist3.Text = GetString("字符输出匹配：") + metaOcrSetData.CharsSelectList3.Count.ToString() + GetString("项");
                toolTip1.SetToolTip(lab_CharsSelectlist3, GetCharsSelectlistShowText(metaOcrSetData, 3));
            }
        }
        

        /// <summary>
        /// Any exception from building the rule, the dialog or the file write is caught and
        /// reported in a message box instead of reaching the form.
        /// </summary>
        private void ts_OCR_Save_Click(object sender, EventArgs e)
        {
            try
            {
                SaveLogicFile();
            }
            catch
            {
                ShowMsgBox.Invoke("OCR规则代码配置文件读取失败！", "错误");
            }
        }

        /// <summary>
        /// Any exception during opening, reading, decoding or parsing is caught and reported in a
        /// message box.
        /// </summary>
        private void ts_OCR_Open_Click(object sender, EventArgs e)
        {
            try
            {
                OpenLogicFile();
            }
            catch
            {
                ShowMsgBox.Invoke("OCR规则代码配置文件读取失败！", "错误");
            }
        }
        /// <summary>
        /// Reads an .OTS file, decodes it, and hands the rule text to RuleParse. The tree is
        /// rebuilt only when parsing succeeds.
        /// </summary>
        private void OpenLogicFile()
        {
            OpenFileDialog sdig = new OpenFileDialog();
            sdig.Filter = GetString("OCR规则代码文件") + @"|*.OTS";
            sdig.FilterIndex = 1;
            sdig.RestoreDirectory = true;
            if (sdig.ShowDialog() == DialogResult.OK)
            {
                using (Stream fs = sdig.OpenFile())
                {
                    // The buffer holds 4096 bytes. A longer file makes Read throw, because the
                    // requested count exceeds the buffer, and the click handler's catch reports
                    // it.
                    byte[] byteSource = new byte[0x1000];
                    int n = fs.Read(byteSource, 0, (int)fs.Length);
                    // Files under 6 bytes are rejected before decoding.
                    if (n < 6 || n > byteSource.Length)
                    {
                        ShowMsgBox.Invoke("OCR规则代码配置文件读取失败！", "错误");
                        fs.Close();
                        return;
                    }
                    fs.Close();
                    // This reverses SaveLogicFile: the ASCII text is Base64-decoded and each byte
                    // becomes one char. Invalid Base64 throws FormatException.
                    string rule = Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(byteSource,0,n)).Aggregate(string.Empty, (current, t) => current + ((char)t).ToString());

                    // ReloadTreeview rebuilds from metaOcrSetDatas, so the tree shows whatever
                    // RuleParse left in that list.
                    if (RuleParse(rule))
                    {
                        _rulesCode = rule;
                        ReloadTreeview();
                    }
                    else
                    {
                        ShowMsgBox.Invoke("指令解析失败", "警告");
                    }
                }
            }
        }
        /// <summary>
        /// Builds the rule from all tasks, packs it into bytes one per character, and writes it as
        /// Base64 ASCII text.
        /// </summary>
        private void SaveLogicFile()
        {
            _rulesCode = CreateRule(metaOcrSetDatas);
            // Rules under 5 characters are treated as empty and not saved.
            if (_rulesCode.Length < 5)
            {
                ShowMsgBox.Invoke("啥规则都没有不需要保存！", "提示");
                return;
            }
            byte[] byteBuffer = new byte[_rulesCode.Length];
            int n = 0;
            // Characters below 0x100 keep their code as the byte. Any other character is written
            // as 0xFF, so it does not come back unchanged after OpenLogicFile.
            foreach (char t in _rulesCode)
            {
                if (t < 0x100)
                {
                    byteBuffer[n++] = Convert.ToByte(t);
                }
                else
                {
                    byteBuffer[n++] = 0xFF;
                }
            }
            // Base64 of n bytes yields 4·ceil(n/3) characters. For example, a 6-character rule is
            // written as 8 ASCII bytes.
            byte[] convertedBytes = System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(byteBuffer));

            SaveFileDialog sdig = new SaveFileDialog();
            sdig.Filter = GetString("OCR规则代码文件") + @"|*.OTS";
            sdig.FilterIndex = 1;
            sdig.RestoreDirectory = true;
            if (sdig.ShowDialog() == DialogResult.OK)
            {
                using (Stream fs = sdig.OpenFile())
                {
                    fs.Write(convertedBytes, 0, convertedBytes.Length);
                    fs.Close();
                }
                ShowMsgBox.Invoke("OCR规则代码配置文件已保存！", "提示");
            }
        }

        private void ts_OCR_OpenImage_Click(object sender, EventArgs e)
        {
            ImagePage_OpenFile();
        }
        /// <summary>
        /// Loads one image file into a Bitmap and hands it to AddImage and then ShowImage(-1).
        /// </summary>
        private void ImagePage_OpenFile()
        {
            OpenFileDialog sdig = new OpenFileDialog();
            sdig.Filter = "bitmap|*.bmp|JPEG|*.jpg|TIFF|*.tif|PNG|*.png";
            sdig.FilterIndex = 1;
            sdig.RestoreDirectory = true;
            if (sdig.ShowDialog() == DialogResult.OK)
            {
                using (Stream fs = sdig.OpenFile())
                {
                    // The file is copied into memory so the file stream can be closed. The
                    // MemoryStream is not disposed, because a GDI+ Bitmap needs its source stream
                    // for its whole lifetime.
                    MemoryStream ms = new MemoryStream();
                    fs.CopyTo(ms);
                    AddImage(new Bitmap(ms));
                    ShowImage(-1);
                }
            }
        }

        /// <summary>
        /// Rebuilds the rule from all tasks, checks its length, asks for confirmation, and sends it
        /// with the "OTS" command.
        /// </summary>
        private void ts_OCR_Send_Click(object sender, EventArgs e)
        {
            // _rulesCode is overwritten here even when a later check or the confirmation stops the
            // send.
            _rulesCode = CreateRule(metaOcrSetDatas);
            // Without a SendAndReceive delegate the click does nothing and shows no message.
            if (SendAndReceive == null)
            {
                return;
            }
            // Only rules of 4 to 2000 characters are sent. Shorter ones are treated as faulty and
            // longer ones as too complex.
            if (_rulesCode.Length < 4)
            {
                ShowMsgBox.Invoke("当前OCR规则指令有问题，请检查", "警告");
                return;
            }
            if (_rulesCode.Length > 2000)
            {
                ShowMsgBox.Invoke("当前OCR规则指令过于复杂，不支持直接设置", "警告");
                return;
            }
            // The confirmation text is in English only when language is exactly "en". Otherwise
            // the Chinese text is shown. Either way, Cancel aborts.
            if (language == "en")
            {
                if (MessageBox.Show(string.Format("Download Ocr Rule Message:\n{0}\n to Device?", _rulesCode), GetString("确认"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
                {
                    return;
                }
            }
            else if (MessageBox.Show(string.Format("是否将OCR规则指令:\n{0}\n下载到设备中", _rulesCode), GetString("确认"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
            {
                return;
            }
            string strRes = string.Empty;
            // The delegate's bool result decides success. The reply written into strRes is not
            // read here.
            if (SendAndReceive("OTS", _rulesCode, "Download", ref strRes))
            {
                AfterSuccess();
                ShowMsgBox.Invoke("OCR规则指令下载成功！", "提示");
            }
            else
            {
                ShowMsgBox.Invoke("OCR规则指令下载失败！请检查设备连接和指令是否正确", "警告");
            }
        }
        /// <summary>
        /// Reports the sent rule as the new "OTS" value through DValueChanged. It is called only
        /// after a successful download.
        /// </summary>
        private void AfterSuccess()
        {
            DValueChanged("OTS", _rulesCode);
        }
    }
}
