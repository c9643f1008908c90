/*
 * Carries the OCR rule menu commands and the image viewer with its selection overlays. The rules
 * in metaOcrSetDatas are flattened by CreateRule into "OCR&TTCn&…&END". The copy commands turn
 * that string into Base64 (one byte per character) and put it on the clipboard either as commented
 * text or as a barcode image. RuleParse reads the same format back, from the device reply or from
 * pasted clipboard text, and replaces the list before ReloadTreeview. Images sit in a buffer of up
 * to eight, with three RectData lists kept index-aligned beside it. pictureBox2 lies over the
 * shown image and sends mouse input, by rectMode, either to a plain drag selection that fills the
 * Int_* inputs or to a rotatable frame whose handle regions are recorded while it is painted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevComponents.AdvTree;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MetaOCRSet
{
    public partial class MetaOcrSet : Form
    {
        #region MenuStrip
        /// <summary>
        /// Asks the device for its rule text with tag "OTS" and verb "Get". When the exchange
        /// succeeds, the text written into strOut is parsed and the tree is rebuilt. The two
        /// warnings tell a failed exchange apart from text that would not parse.
        /// </summary>
        private void ts_OCR_Query_Click(object sender, EventArgs e)
        {

            string strOut = string.Empty;
            if (SendAndReceive("OTS", "", "Get", ref strOut))
            {
                if (RuleParse(strOut))
                {
                    ReloadTreeview();
                }
                else
                {
                    ShowMsgBox("OCR规则指令解析失败！", "警告");
                }
            }
            else
            {
                ShowMsgBox("OCR规则指令查询失败！请检查设备连接是否正确。", "警告");
            }
        }

        private void ts_OCR_Debug_Click(object sender, EventArgs e)
        {
            OcrDebug(0);
        }

        /// <summary>
        /// Builds the clipboard text as a "### cmdtag" header line, then '#'-prefixed name and
        /// device lines (English labels when language is "en"), the description lines, the bare
        /// Base64 payload, and a usage hint that names formname. Only the payload line lacks a
        /// leading '#', and that is how GetRuleString later picks it out from under the matching
        /// header.
        /// </summary>
        public string RuleSerialize(string cmdtag, string tagname, string devicename, string descriptions, string tagValueBase64, string formname)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("### " + cmdtag);
            if (language == "en")
            {
                sb.AppendLine("# Name:" + tagname);
                sb.AppendLine("# Device:" + devicename);
            }
            else
            {
                sb.AppendLine("# 名称：" + tagname);
                sb.AppendLine("# 设备：" + devicename);
            }

            sb.AppendLine("#");
            // With no description, the whole block is left out, including its closing "#"
            // separator, so the payload follows the first separator directly.
            if (!string.IsNullOrEmpty(descriptions))
            {
                // Lines are split on '\n' and trimmed, so text with "\r\n" endings leaves no stray
                // '\r'. Blank lines are dropped. Each kept line becomes "# line".
                foreach (string item in descriptions.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()))
                {
                    sb.AppendLine("# " + item);
                }
                sb.AppendLine("#");
            }
            sb.AppendLine(tagValueBase64);
            sb.AppendLine("#");
            if (language == "en")
            {
                sb.AppendLine(string.Format("# To use this set of rules, please copy it to the clipboard first, and then click paste custom command in {0}.", formname));
            }
            else
            {
                sb.AppendLine(string.Format("# 想要使用这套规则，请先复制到剪贴板，然后在{0}点击粘贴自定义指令", formname));
            }

            return sb.ToString();

        }
        /// <summary>
        /// Pulls the "OTS" payload out of the clipboard text and decodes it from Base64. Any
        /// exception while reading or decoding shows a warning and stops. When no payload is found,
        /// GetRuleString returns "", which decodes to an empty array with no exception.
        /// RuleParse("") then fails its piece-count test, so the parse-failure warning appears
        /// instead.
        /// </summary>
        private void ts_OCR_Paste_Click(object sender, EventArgs e)
        {
            byte[] RuleBytes;
            string Rules;
            try
            {
                RuleBytes = Convert.FromBase64String(GetRuleString("OTS", Clipboard.GetText()));
            }
            catch
            {
                ShowMsgBox("数据读取失败，请查看剪切板是否正常", "警告");
                return;
            }

            // Each byte becomes the char with the same code (0–255), reversing the char-to-byte
            // mapping of the copy commands. Example: bytes 0x4F 0x43 0x52 give "OCR".
            Rules = RuleBytes.Aggregate(string.Empty, (current, t) => current + ((char)t).ToString());

            if (RuleParse(Rules))
            {
                // The raw rule text is stored only after a successful parse, so a rejected paste
                // leaves _rulesCode and the rule list as they were.
                _rulesCode = Rules;
                ReloadTreeview();
            }
            else
            {
                ShowMsgBox("指令解析失败", "警告");
            }
        }
        /// <summary>
        /// Walks the trimmed lines. A line starting with '#' is a comment, and a line starting with
        /// "###" also sets the current tag to the text after the three hashes. The first
        /// non-comment line under a tag equal to cmdtag is returned. Example: "### OTS\n#
        /// Name:x\nQUJD" returns "QUJD". When tags exist but none matches, the result is "".
        /// </summary>
        public string GetRuleString(string cmdtag, string rulestring)
        {
            var rules = rulestring.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim());
            string strCurrentCmd = string.Empty;
            string strCurrentRule = string.Empty;
            foreach (var item in rules)
            {
                if (item.StartsWith("#"))
                {
                    if (item.StartsWith("###"))
                    {
                        strCurrentCmd = item.Substring(3).Trim();
                    }
                    continue;
                }
                // Empty pieces are removed before trimming, so a whitespace-only line arrives here
                // as "" and is skipped by this test.
                if (item.Trim().Length > 0)
                {
                    strCurrentRule = item.Trim();
                    if (strCurrentCmd == cmdtag)
                    {
                        return strCurrentRule;
                    }
                }
            }
            // strCurrentRule holds the last payload line seen, so among several headerless lines
            // the final one wins. A "###" line with nothing after it also leaves the tag empty and
            // takes this path.
            if (strCurrentCmd.Length < 1)
            {//如果不包含“###”指令标识符或者不存在CmdTag值,直接返回指令规则内容
                return strCurrentRule;
            }

            return string.Empty;
        }
        /// <summary>
        /// Regenerates the rule string from the current list and keeps it in _rulesCode. Each char
        /// is mapped to one byte, and any char above 255 becomes 255, so such characters do not
        /// come back unchanged on paste. The bytes are Base64-encoded and wrapped by RuleSerialize,
        /// with the printed tree as the description. Example: an empty list gives "OCR&amp;END",
        /// bytes 4F 43 52 26 45 4E 44, Base64 "T0NSJkVORA==".
        /// </summary>
        private void ts_OCR_Copyedit_Click(object sender, EventArgs e)
        {
            _rulesCode = CreateRule(metaOcrSetDatas);
            // The array can be sized to the string length because every char yields exactly one
            // byte.
            byte[] bytes = new byte[_rulesCode.Length];
            int n = 0;
            foreach (char t in _rulesCode)
            {
                if (t <= 255)
                {
                    bytes[n++] = Convert.ToByte(t);
                }
                else
                {
                    bytes[n++] = 255;
                }
            }
            string ruleBase64 = Convert.ToBase64String(bytes);
            try
            {
                // treeViewStr is a shared field that PrintRecursive appends to. It is recreated
                // here so the text from an earlier copy is not carried into this one.
                treeViewStr = new StringBuilder();
                foreach (TreeNode treeNode in treeView1.Nodes)
                {
                    PrintRecursive(treeNode);
                }
                Clipboard.SetText(RuleSerialize("OTS", GetString("OCR规则"), "FV", treeViewStr.ToString(), ruleBase64, GetString("OCR编辑界面")));
                ShowMsgBox("OCR规则代码已复制，粘贴可显示相关规则", "提示");
            }
            catch (Exception ec)
            {
                MessageBox.Show(ec.Message, "警告");
            }
        }

        /// <summary>
        /// Prints the tree depth-first, each node before its children, one line per node, with a
        /// prefix chosen by the node's Level. Example: root "A" with child "B" gives "A" then
        /// "|__B".
        /// </summary>
        private void PrintRecursive(TreeNode treeNode)
        {
            treeViewStr.AppendLine(GetSpace(treeNode.Level) + treeNode.Text);

            foreach (TreeNode tn in treeNode.Nodes)
            {
                PrintRecursive(tn);
            }
        }

        /// <summary>
        /// Levels 0 to 4 get growing "|  " indents ending in "|__". Example: level 2 gives "|
        /// |__". Any deeper or negative level falls to default and prints flush left like a root.
        /// </summary>
        private string GetSpace(int index)
        {
            switch (index)
            {
                case 0:
                    return "";
                case 1:
                    return "|__";
                case 2:
                    return "|  |__";
                case 3:
                    return "|  |  |__";
                case 4:
                    return "|  |  |  |__";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Encodes the rules exactly as the text copy does, also updating _rulesCode. The Base64
        /// string is then handed to BarcodeGet as a stream with tag "OTS". When BarcodeGet returns
        /// null, nothing is copied and no message is shown.
        /// </summary>
        private void ts_OCR_CopyBarcode_Click(object sender, EventArgs e)
        {
            _rulesCode = CreateRule(metaOcrSetDatas);
            byte[] bytes = new byte[_rulesCode.Length];
            int n = 0;
            foreach (char t in _rulesCode)
            {
                if (t <= 255)
                {
                    bytes[n++] = Convert.ToByte(t);
                }
                else
                {
                    bytes[n++] = 255;
                }
            }

            string ruleBase64 = Convert.ToBase64String(bytes);
            // Base64 output is pure ASCII, so ASCII encoding keeps every character.
            Bitmap image = BarcodeGet(new System.IO.MemoryStream(ASCIIEncoding.ASCII.GetBytes(ruleBase64)), "OTS");
            if (image != null)
            {
                try
                {
                    Clipboard.SetImage(image);
                    ShowMsgBox("配置文件已生成条码,可在word等软件中中粘贴使用。", "提示");
                }
                catch
                {
                    ShowMsgBox("将条码复制到剪切板失败，请检查剪切板是否被占用", "提示");
                }
            }
        }

        /// <summary>
        /// Produces "OCR&amp;TTC&lt;n&gt;&amp;rule1&amp;…&amp;ruleN&amp;END", replacing each "TRC*"
        /// in a rule's text with its 1-based position. Example: two rules give
        /// "OCR&amp;TTC2&amp;…TRC1…&amp;…TRC2…&amp;END". An empty list gives just "OCR&amp;END",
        /// which RuleParse treats as a special case.
        /// </summary>
        private string CreateRule(List<MetaOcrSetData> rules)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("OCR&");
            if (rules.Count > 0)
            {
                sb.Append("TTC" + rules.Count.ToString() + "&");
                for (int i = 0; i < rules.Count; i++)
                {
                    sb.Append(rules[i].GetCurrentRule().Replace("TRC*", "TRC" + (i + 1).ToString()) + "&");
                }
            }
            sb.Append("END");
            return sb.ToString();
        }

        /// <summary>
        /// "OCR&amp;END" clears the list. Any other text must split on '&amp;' into more than three
        /// non-empty pieces, with "OCR" first, "END" last and a second piece starting with "TTC".
        /// The number after "TTC" is not compared with the count of rule pieces. Rules are
        /// collected into a new list, and one negative SetValueByRule result returns false before
        /// metaOcrSetDatas is touched. Example: "OCR&amp;TTC1&amp;r&amp;END" is four pieces holding
        /// one rule, while "OCR&amp;TTC0&amp;END" has three and is rejected.
        /// </summary>
        private bool RuleParse(string rule)
        {
            if (rule == "OCR&END")
            {
                metaOcrSetDatas.Clear();
                return true;
            }

            string[] rules = rule.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);////OCR规则1&OCR规则2&OCR规则3&……&END
            if (rules != null && rules.Length > 3 && rules[0] == "OCR" && rules[rules.Length - 1] == "END" && rules[1].StartsWith("TTC"))
            {
                List<MetaOcrSetData> list = new List<MetaOcrSetData>();
                for (int i = 2; i < rules.Length - 1; i++)
                {
                    MetaOcrSetData dataItem = new MetaOcrSetData();
                    if (dataItem.SetValueByRule(rules[i]) >= 0)
                    {
                        list.Add(dataItem);
                    }
                    else
                    {
                        return false;
                    }
                }
                metaOcrSetDatas = list;
                taskNum = metaOcrSetDatas.Count;
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Image and ImageBox Operation
        /// <summary>
        /// When eight images are already held, the oldest image and its three RectData entries are
        /// removed together, so index i still means the same image in all four lists. The image is
        /// then appended with fresh RectData. Example: adding to a full buffer leaves the count at
        /// 8, and the old second image becomes index 0.
        /// </summary>
        private int AddImage(Bitmap image)
        {
            if (imageStreamList.Count > 7)
            {//恢复缓冲区为8个Images
                imageStreamList.RemoveAt(0);
                row1RectDatas.RemoveAt(0);
                row2RectDatas.RemoveAt(0);
                row3RectDatas.RemoveAt(0);
            }
            imageStreamList.Add(image);
            //每次增加一个图片都添加默认的矩形数据
            row1RectDatas.Add(new RectData());
            row2RectDatas.Add(new RectData());
            row3RectDatas.Add(new RectData());
            ImageCount = imageStreamList.Count;
            lab_state_Info.Text = LogTag() + "Images Add,Images Count:" + ImageCount;
            return imageStreamList.Count;
        }

        /// <summary>
        /// Removes the image and its three RectData entries at index; index must be valid whenever
        /// the list is non-empty. CurrentImageIndex is then clamped to the new last index and
        /// becomes -1 when the list empties. Example: deleting index 2 of 3 leaves 2 images with
        /// CurrentImageIndex 1.
        /// </summary>
        private int DeleteImage(int index)
        {
            if (imageStreamList.Count > 0)
            {
                imageStreamList.RemoveAt(index);
                row1RectDatas.RemoveAt(index);
                row2RectDatas.RemoveAt(index);
                row3RectDatas.RemoveAt(index);
            }
            ImageCount = imageStreamList.Count;
            //由于删除的情况特殊，放到这里来调整
            if (CurrentImageIndex > ImageCount - 1)
            {
                CurrentImageIndex = ImageCount - 1;
            }
            lab_state_Info.Text = LogTag() + "Images Delete,Images Count:" + ImageCount;
            return imageStreamList.Count;
        }

        /// <summary>
        /// An out-of-range index wraps: -1 or lower picks the last image and anything past the end
        /// picks the first, which is what makes the previous and next buttons cycle. Each call
        /// hides the overlay and resets rectMode. For rowUpdateIndex 1 to 3, a used RectData for
        /// this image then restores the rotated frame, scaled by m_Zoom.
        /// </summary>
        private void ShowImage(int index)
        {
            if (ImageCount <= 0)
            {
                lab_ImageSequence.Text = "0/0";
                pictureBox.Image = null;
                return;
            }
            else
            {
                rectMode = RectMode.none;
                pictureBox2.Hide();
                if (index < 0)
                {
                    CurrentImageIndex = imageStreamList.Count - 1;
                }
                else if (index > ImageCount - 1)
                {
                    CurrentImageIndex = 0;
                }
                else
                {
                    CurrentImageIndex = index;
                }
                // The old size is read before the image is swapped, so ResizeImageBox runs only
                // when the new image's size differs.
                Size sizeOfOld = pictureBox.Image == null ? new Size(0, 0) : pictureBox.Image.Size;
                pictureBox.Image = imageStreamList[CurrentImageIndex];
                if (pictureBox.Image.Size != sizeOfOld)
                {
                    ResizeImageBox();
                }
                //显示框位置显示
                if (rowUpdateIndex > 0 && rowUpdateIndex < 4)
                {
                    List<RectData> tempRectDatas = new List<RectData>();
                    switch (rowUpdateIndex)
                    {
                        case 1:
                            tempRectDatas = row1RectDatas;
                            break;
                        case 2:
                            tempRectDatas = row2RectDatas;
                            break;
                        case 3:
                            tempRectDatas = row3RectDatas;
                            break;
                        default:
                            break;
                    }
                    if (tempRectDatas[CurrentImageIndex].IsUsed)
                    {
                        rectMode = RectMode.rotaRectangle;
                        _rcRect.X = tempRectDatas[CurrentImageIndex].StartX * m_Zoom;
                        _rcRect.Y = tempRectDatas[CurrentImageIndex].StartY * m_Zoom;
                        _rcRect.Width = tempRectDatas[CurrentImageIndex].Width * m_Zoom;
                        _rcRect.Height = tempRectDatas[CurrentImageIndex].Height * m_Zoom;
                        // The stored angle is mirrored into the frame's drawing angle, kept in
                        // [0,360). Example: Angle 30 gives 330, and Angle 0 gives 0 rather than
                        // 360.
                        _snAngle = (360 - tempRectDatas[CurrentImageIndex].Angle) % 360;
                        pictureBox2.Show();
                    }
                }

                lab_ImageSize.Text = string.Format("{0},{1}", pictureBox.Image.Size.Width, pictureBox.Image.Size.Height);

                lab_ImageSequence.Text = string.Format("{0}/{1}", CurrentImageIndex + 1, ImageCount);
            }
        }

        private void ts_OCR_Image_Click(object sender, EventArgs e)
        {
            try
            {
                Bitmap getImage;
                // When ImageGet reports an image, it is buffered and shown with ShowImage(-1),
                // which wraps to the newest entry. Otherwise a notice says there is no recent
                // image.
                if (ImageGet(out getImage, 0))
                {
                    AddImage(getImage);
                    ShowImage(-1);
                }
                else
                {
                    ShowMsgBox("无最近一次图像！", "提示");
                }
            }
            catch (Exception ec)
            {
                ShowMsgBox(ec.Message, "提示");
            }
        }

        private void btn_LastImage_Click(object sender, EventArgs e)
        {
            ShowImage(CurrentImageIndex - 1);
        }

        private void btn_NextImage_Click(object sender, EventArgs e)
        {
            ShowImage(CurrentImageIndex + 1);
        }

        private void Btn_DeleteImage_Click(object sender, EventArgs e)
        {
            DeleteImage(CurrentImageIndex);
            // After a deletion the same index shows the image that followed. If the last image was
            // deleted, the clamped index shows the new last one. With nothing left, ShowImage
            // clears the view.
            ShowImage(CurrentImageIndex);
        }

        private void btn_ZoomIn_Click(object sender, EventArgs e)
        {
            // The zoom buttons step the ratio combo one entry at a time and do nothing at the
            // first or last entry.
            if (cbo_Img_Ratio.SelectedIndex < cbo_Img_Ratio.Items.Count - 1)
            {
                cbo_Img_Ratio.SelectedIndex = cbo_Img_Ratio.SelectedIndex + 1;
            }
        }

        private void btn_ZoomOut_Click(object sender, EventArgs e)
        {
            if (cbo_Img_Ratio.SelectedIndex > 0)
            {
                cbo_Img_Ratio.SelectedIndex = cbo_Img_Ratio.SelectedIndex - 1;
            }
        }

        private void cmb_Zoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The scroll position is reset to the top-left first, so the positions ResizeImageBox
            // sets are not offset by an earlier scroll.
            this.panel_ImageWnd.AutoScrollPosition = new System.Drawing.Point(0, 0);
            ResizeImageBox();
        }

        /// <summary>
        /// rectSize keeps the frame's size before any rescale. The zoom comes from the combo text
        /// with its trailing character removed, so "150%" gives 1.5 and a 640x480 image becomes
        /// 960x720. Text that is not a number makes ToInt16 throw.
        /// </summary>
        private void ResizeImageBox()
        {
            if (pictureBox.Image == null)
            {
                return;
            }
            rectSize = new System.Drawing.Size((int)_rcRect.Width, (int)_rcRect.Height);
            if (cbo_Img_Ratio.Text == "100%")
            {
                m_Zoom = 1;
                pictureBox.Width = pictureBox.Image.Width;
                pictureBox.Height = pictureBox.Image.Height;
            }
            else
            {

                m_Zoom = System.Convert.ToInt16(cbo_Img_Ratio.Text.Remove(cbo_Img_Ratio.Text.Length - 1)) / 100f;
                pictureBox.Width = (int)(pictureBox.Image.Width * m_Zoom);
                pictureBox.Height = (int)(pictureBox.Image.Height * m_Zoom);
            }

            // An axis smaller than the panel is centred (panel 800, box 600 gives Left 100). A
            // larger axis is pinned at 0 so the panel can scroll it.
            if (pictureBox.Width < this.panel_ImageWnd.Width)
            {
                pictureBox.Left = (this.panel_ImageWnd.Width - pictureBox.Width) / 2;
            }
            else
            {
                pictureBox.Left = 0;
            }
            if (pictureBox.Height < this.panel_ImageWnd.Height)
            {
                pictureBox.Top = (this.panel_ImageWnd.Height - pictureBox.Height) / 2;
            }
            else
            {
                pictureBox.Top = 0;
            }
            if (pictureBox2 != null)
            {
                pictureBox2.Left = 0;
                pictureBox2.Top = 0;
                pictureBox2.Width = pictureBox.Width;
                pictureBox2.Height = pictureBox.Height;
                // When the zoom has changed, the frame is rebuilt at (50,50) with its size scaled
                // by m_Zoom/lastZoom. Example: a 100x40 frame going from zoom 1 to 2 becomes
                // 200x80.
                if (lastZoom != m_Zoom)
                {
                    _rcRect = new RectangleF(50, 50, rectSize.Width * m_Zoom / lastZoom, rectSize.Height * m_Zoom / lastZoom);
                    lastZoom = m_Zoom;
                }
            }
            if (pictureBox3 != null)
            {
                pictureBox3.Left = 0;
                pictureBox3.Top = 0;
                pictureBox3.Width = pictureBox.Width;
                pictureBox3.Height = pictureBox.Height;
            }
        }

        /// <summary>
        /// Creates two transparent overlays as children of pictureBox, at its origin and size, both
        /// hidden. Being children, their mouse coordinates are picture-box pixels, so they are
        /// zoomed image pixels. Only pictureBox2 gets mouse and paint handlers; pictureBox3 is just
        /// placed and sized.
        /// </summary>
        private void NewPictureBox()
        {

            pictureBox3 = new PictureBox();
            pictureBox3.Hide();
            pictureBox3.Parent = this.pictureBox;
            pictureBox3.Location = new System.Drawing.Point(0, 0);
            pictureBox3.Size = pictureBox.Size;
            pictureBox3.BorderStyle = BorderStyle.None;
            pictureBox3.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox3.TabIndex = 0;
            pictureBox3.TabStop = false;
            pictureBox3.BackColor = Color.Transparent;

            pictureBox2 = new PictureBox();
            pictureBox2.Hide();
            pictureBox2.Parent = this.pictureBox;
            pictureBox2.Location = new System.Drawing.Point(0, 0);
            pictureBox2.Size = pictureBox.Size;
            pictureBox2.BorderStyle = BorderStyle.None;
            pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox2.TabIndex = 0;
            pictureBox2.TabStop = false;
            pictureBox2.BackColor = Color.Transparent;


            pictureBox2.MouseDown += new MouseEventHandler(pictureBox2_MouseDown);
            pictureBox2.MouseMove += new MouseEventHandler(pictureBox2_MouseMove);
            pictureBox2.MouseUp += new MouseEventHandler(pictureBox2_MouseUp);
            pictureBox2.Paint += new PaintEventHandler(PictureBox2_Paint);

        }


        private void Btn_AreaSelect_Click(object sender, EventArgs e)
        {
            // Drag selection is offered only when an image is shown at the size held in ImageSize.
            // It switches the overlay to plain-rectangle mode and shows it.
            if (pictureBox.Image != null && pictureBox.Image.Size == ImageSize)
            {
                if (this.ck_isSelectArea.Checked == false)
                {//进行框选，勾选“框选有效”
                    this.ck_isSelectArea.Checked = true;
                }
                rectMode = RectMode.rectangle;
                pictureBox2.Show();
            }
            else
            {
                ShowMsgBox("仅当显示图像是原图时，支持框选操作", "提示");
            }
        }

        /// <summary>
        /// Returns, in radians, the angle of fixed→tPt1 minus that of fixed→tPt2, without
        /// normalising, so it can fall anywhere between −2π and 2π. Example: fixed (0,0), tPt1
        /// (1,0), tPt2 (0,1) gives 0 − π/2 = −π/2.
        /// </summary>
        private float GetAngleBetweenTwoPointsWithFixedPoint(PointF tPt1, PointF tPt2, PointF tPtFixed) //三点计算
        {

            float ptAngle = (float)Math.Atan2(tPt1.Y - tPtFixed.Y, tPt1.X - tPtFixed.X);
            float mouseAngle = (float)Math.Atan2(tPt2.Y - tPtFixed.Y, tPt2.X - tPtFixed.X);

            return ptAngle - mouseAngle;
        }

        /// <summary>
        /// Normalises the sum into [0,360), where a negative value becomes 360 − (|x| mod 360), so
        /// −30 gives 330. It then snaps to a multiple of 45 when within 2 degrees, the first target
        /// that matches winning. Examples: 44 gives 45, 359 gives 0, and 10 stays 10.
        /// </summary>
        private float EditRotateAngle(float snRotation, float dbAngle)  //编辑角度
        {
            float dbRotation = snRotation + dbAngle;

            if (dbRotation >= 360) dbRotation %= 360;
            if (dbRotation < 0) dbRotation = 360 - -dbRotation % 360;

            bool bQuantized = false;
            for (float snTarget = 0; snTarget <= 360; snTarget += 45)
            {
                dbRotation = QuantizeRotation(dbRotation, snTarget, ref bQuantized);


                if (bQuantized) break;
            }

            return dbRotation;
        }

        /// <summary>
        /// Builds a ±2 degree window around snTarget and normalises both ends into [0,360). When
        /// the window crosses 0, min is greater than max, so a value at either end counts. Example:
        /// for target 0 the window runs from 358 to 2. Target 360 has the same window as 0, which
        /// the caller tries first, so a snap there always gives 0.
        /// </summary>
        private float QuantizeRotation(float snRotation, float snTarget, ref bool bQuantized)
        {
            float snLimit = 2;
            float snRotationMin = snTarget - snLimit;
            float snRotationMax = snTarget + snLimit;

            if (snRotationMin >= 360) snRotationMin %= 360;
            if (snRotationMin < 0) snRotationMin = 360 - -snRotationMin % 360;
            if (snRotationMax >= 360) snRotationMax %= 360;
            if (snRotationMax < 0) snRotationMax = 360 - -snRotationMax % 360;

            if (snRotationMin < snRotationMax)
            {
                if (snRotation >= snRotationMin && snRotation <= snRotationMax)
                {
                    bQuantized = true;
                    return snTarget;
                }
                else
                {
                    return snRotation;
                }
            }
            else if (snRotation >= snRotationMin && snRotation <= 360 || snRotation >= 0 && snRotation <= snRotationMax)
            {
                bQuantized = true;
                return snTarget;
            }
            else
            {
                return snRotation;
            }
        }
        /// <summary>
        /// Rotates about centerPoint by the standard 2D formula. With screen y pointing down, a
        /// positive angle turns clockwise on screen. Both coordinates are truncated toward zero by
        /// the int casts. Example: (10,0) about (0,0) by 90 degrees gives (0,10).
        /// </summary>
        private PointF RotatePoint(PointF pointToRotate, PointF centerPoint, double angleInDegrees) //角度旋转变换
        {
            double angleInRadians = angleInDegrees * (Math.PI / 180);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            return new PointF((int)(cosTheta *
                                           (pointToRotate.X - centerPoint.X) -
                                           sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                                     (int)(sinTheta *
                                           (pointToRotate.X - centerPoint.X) +
                                           cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y));
        }
        /// <summary>
        /// Adds to the frame angle an offset for the handle's edge direction: 0 for left and right,
        /// 45 for the LT–RB diagonal, 90 for top and bottom, 135 for RT–LB. The total is then
        /// mapped onto one of four resize cursors by angle bands. Example: _snAngle 30 on the Top
        /// handle gives 120 and SizeNESW. An angle between bands, such as 24, gets the default
        /// cursor.
        /// </summary>
        private Cursor AnchorToCursor(int eAnchor) //动态鼠标形状设置
        {
            float snRotationAngle = _snAngle;
            switch (eAnchor)
            {
                case Anchor.Rotate:
                    return RotateCursor();

                case Anchor.LeftTop:
                case Anchor.RightBottom:
                    snRotationAngle += 45;
                    break;

                case Anchor.Top:
                case Anchor.Bottom:
                    snRotationAngle += 90;
                    break;

                case Anchor.RightTop:
                case Anchor.LeftBottom:
                    snRotationAngle += 135;
                    break;

                case Anchor.Left:
                case Anchor.Right:
                default:
                    break;
            }

            if (snRotationAngle > 360) snRotationAngle -= 360;

            if (snRotationAngle >= 26 && snRotationAngle <= 68 || snRotationAngle >= 204 && snRotationAngle <= 248)
                return Cursors.SizeNWSE;
            if (snRotationAngle >= 69 && snRotationAngle <= 113 || snRotationAngle >= 249 && snRotationAngle <= 293)
                return Cursors.SizeNS;
            if (snRotationAngle >= 114 && snRotationAngle <= 158 || snRotationAngle >= 294 && snRotationAngle <= 338)
                return Cursors.SizeNESW;
            if (snRotationAngle >= 0 && snRotationAngle <= 23 || snRotationAngle >= 159 && snRotationAngle <= 203 || snRotationAngle >= 339 && snRotationAngle <= 360)
                return Cursors.SizeWE;

            return Cursors.Default;
        }

        /// <summary>
        /// The rotate cursor is loaded once from the embedded "MetaOCRSet.rotate.cur" resource and
        /// cached under "Rotate"; later calls reuse that instance.
        /// </summary>
        private Cursor RotateCursor()
        {
            if (_oCollCursors.Contains("Rotate"))
                return _oCollCursors["Rotate"] as Cursor;

            Cursor oCursor = new Cursor(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("MetaOCRSet.rotate.cur"));
            _oCollCursors.Add("Rotate", oCursor);

            return oCursor;
        }
        private Cursor MoveCursor()
        {
            return Cursors.SizeAll;
        }
        private void pictureBox2_MouseDown(object sender, MouseEventArgs e)
        {
            PictureBox thisBox = sender as PictureBox;

            // The overlay's mouse handlers all dispatch on rectMode, so in none mode the overlay
            // ignores the mouse.
            switch (rectMode)
            {
                case RectMode.rectangle:
                    RectDown(e);
                    break;
                case RectMode.rotaRectangle:
                    RectRotaDown(e, thisBox);
                    break;
                default:
                    break;
            }
        }

        private void pictureBox2_MouseMove(object sender, MouseEventArgs e)
        {
            PictureBox thisBox = sender as PictureBox;
            switch (rectMode)
            {
                case RectMode.rectangle:
                    RectMove(e, thisBox);
                    break;
                case RectMode.rotaRectangle:
                    RectRotaMove(e, thisBox);
                    break;
                default:
                    break;
            }
        }

        private void pictureBox2_MouseUp(object sender, MouseEventArgs e)
        {
            PictureBox thisBox = sender as PictureBox;
            switch (rectMode)
            {
                case RectMode.rectangle:
                    RectUp(e, thisBox);
                    break;
                case RectMode.rotaRectangle:
                    RectRotaUp(e, thisBox);
                    break;
                default:
                    break;
            }
        }

        private void RectDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_StartPos = new Point(e.X, e.Y);
            }
        }

        private void RectMove(MouseEventArgs e, PictureBox thisBox)
        {
            if (e.Button == MouseButtons.Left)
            {
                // While the left button is held, each move redraws a dashed yellow rectangle from
                // the press point to the clamped current point.
                DrawDecRect(thisBox, BuildRect(thisBox, m_StartPos, new Point(e.X, e.Y)), Color.FromArgb(255, 255, 0), false);
            }
        }

        /// <summary>
        /// Maps the drag rectangle from overlay pixels to image pixels, treating the MaxValue of
        /// Int_EndX and Int_EndY as image width and height. Multiplying before dividing keeps
        /// integer precision. Example: MaxValue 1280 with a 640-wide box (50%), and Left 100, Width
        /// 200, gives StartX 200 and EndX 600.
        /// </summary>
        private void RectUp(MouseEventArgs e, PictureBox thisBox)
        {
            //存在画框小于十，无效的情况
            if (e.Button == MouseButtons.Left && Math.Abs(e.X - m_StartPos.X) > 10 && Math.Abs(e.Y - m_StartPos.Y) > 10)
            {
                Rectangle rect = BuildRect(thisBox, m_StartPos, new Point(e.X, e.Y));
                int imageWidth = Int_EndX.MaxValue;
                int imageHeight = Int_EndY.MaxValue;
                this.Int_StartX.Value = imageWidth * rect.Left / pictureBox.Width; ;
                this.Int_EndX.Value = imageWidth * (rect.Left + rect.Width) / pictureBox.Width; ;
                this.Int_StartY.Value = imageHeight * rect.Top / pictureBox.Height;
                this.Int_EndY.Value = imageHeight * (rect.Top + rect.Height) / pictureBox.Height; ;
            }
        }

        /// <summary>
        /// Clamps only the end point into [0, box size]; the start came from a press inside the
        /// box. The top-left corner takes the smaller coordinate on each axis. Example: start
        /// (100,50) and end (40,−10) clamp to (40,0) and give the rectangle (40,0,60,50).
        /// </summary>
        private Rectangle BuildRect(PictureBox thisBox, Point start, Point end)
        {
            Point endPoint = new Point();
            endPoint.X = (end.X >= thisBox.Size.Width) ? thisBox.Size.Width : ((end.X <= 0) ? 0 : end.X);
            endPoint.Y = (end.Y >= thisBox.Size.Height) ? thisBox.Size.Height : ((end.Y <= 0) ? 0 : end.Y);
            //重新确定矩形的起始坐标（X,Y,Width,Height）
            Point startPoint = new Point();
            startPoint.X = (endPoint.X < start.X) ? endPoint.X : start.X;
            startPoint.Y = (endPoint.Y < start.Y) ? endPoint.Y : start.Y;

            return new Rectangle(startPoint.X, startPoint.Y, Math.Abs(endPoint.X - start.X), Math.Abs(endPoint.Y - start.Y));
        }

        /// <summary>
        /// OCR指定区域标示虚线框
        /// </summary>
        /// <param name="thisBox"></param>
        /// <param name="rect"></param>
        /// <param name="color"></param>
        /// <param name="bSolid"></param>
        private void DrawDecRect(PictureBox thisBox, Rectangle rect, Color color, bool bSolid)
        {

            // A fresh bitmap is drawn on every move, so only the current dashed frame is shown and
            // earlier frames are cleared; the previous one is disposed.
            Bitmap bmp = new Bitmap(thisBox.Width, thisBox.Height);
            Graphics drh = Graphics.FromImage(bmp);
            Pen p = new Pen(color, 2);
            if (!bSolid)
                p.DashStyle = DashStyle.Dash;
            drh.DrawRectangle(p, rect);
            Image old = thisBox.Image;
            thisBox.Image = bmp;
            old?.Dispose();
            p.Dispose();
            drh.Dispose();
        }

        /// <summary>
        /// Runs only on a left press with no operation under way. Anchors are tested from LeftTop
        /// to Rotate against the regions made by the last Paint. The first hit starts that
        /// operation; the cast from the anchor index to MouseOperation relies on the two sharing
        /// values. Rect, centre and angle are saved as the fixed baseline for the drag. A press
        /// inside the frame body starts a move, and a press elsewhere starts nothing.
        /// </summary>
        private void RectRotaDown(MouseEventArgs e, PictureBox thisBox)
        {
            if (e.Button != MouseButtons.Left)
                return;

            if (_eMouseOperation != MouseOperation.None)
                return;

            // The press point is cleared first, so a press that hits nothing leaves no stale
            // origin behind.
            _ptMouseDown = PointF.Empty;

            for (int i = Anchor.LeftTop; i <= Anchor.Rotate; i++)
            {
                if (_rgAnchors[i] != null && _rgAnchors[i].IsVisible(e.Location))
                {
                    _eMouseOperation = (MouseOperation)i;
                    _ptMouseDown = e.Location;
                    _rcMoveResizeInitRect = _rcRect;
                    _ptResizeMouseDownCenterOrigin = _ptCenter;
                    _snRotationInitAngle = _snAngle;

                    return;
                }
            }
            if (_rgRect != null && _rgRect.IsVisible(e.Location))
            {
                thisBox.Cursor = MoveCursor();

                _eMouseOperation = MouseOperation.Move;
                _ptMouseDown = e.Location;
                _rcMoveResizeInitRect = _rcRect;

                return;
            }
        }

        private void RectRotaMove(MouseEventArgs e, PictureBox thisBox)
        {
            // With no operation, only the hover cursor is updated, and handles take priority over
            // the frame body. During an operation, every offset is measured from the press point
            // and applied to the saved rectangle, not to the last one. A redraw is requested only
            // when the rectangle or angle actually changes.
            switch (_eMouseOperation)
            {
                case MouseOperation.None:
                    {
                        Cursor eCursor = Cursors.Default;

                        for (int i = Anchor.LeftTop; i <= Anchor.Rotate; i++)
                        {
                            if (_rgAnchors[i] != null && _rgAnchors[i].IsVisible(e.Location))
                            {
                                eCursor = AnchorToCursor(i);
                                break;
                            }
                        }
                        if (eCursor == Cursors.Default && _rgRect != null && _rgRect.IsVisible(e.Location))
                        {
                            eCursor = MoveCursor();
                        }
                        if (!thisBox.Cursor.Equals(eCursor))
                            thisBox.Cursor = eCursor;
                    }
                    break;

                case MouseOperation.Move:
                    {
                        PointF ptOffset = new PointF(e.Location.X - _ptMouseDown.X, e.Location.Y - _ptMouseDown.Y);


                        // An empty saved rectangle stops the move, so a frame that never had a
                        // size is not dragged.
                        if (_rcMoveResizeInitRect.IsEmpty)
                        {
                            return;
                        }
                        RectangleF rcNewRect = _rcMoveResizeInitRect;
                        rcNewRect.Offset(ptOffset);

                        if (_rcRect.Equals(rcNewRect))
                        {
                            return;
                        }

                        _rcRect = rcNewRect;

                        thisBox.Invalidate();

                    }
                    break;

                case MouseOperation.LeftTop:
                case MouseOperation.Top:
                case MouseOperation.RightTop:
                case MouseOperation.Right:
                case MouseOperation.RightBottom:
                case MouseOperation.Bottom:
                case MouseOperation.LeftBottom:
                case MouseOperation.Left:
                    {
                        PointF ptMouseTo = e.Location;
                        // The mouse point is rotated back by the frame angle about the press
                        // point, so the offset is measured along the frame's own unrotated axes.
                        // Example: at 90 degrees, dragging the Right handle 15 px downward becomes
                        // (15,0) and widens the frame by 15.
                        if (_snAngle != 0)
                            ptMouseTo = RotatePoint(ptMouseTo, _ptMouseDown, -_snAngle);

                        PointF ptOffset = new PointF(ptMouseTo.X - _ptMouseDown.X, ptMouseTo.Y - _ptMouseDown.Y);

                        RectangleF rcNewRect = _rcMoveResizeInitRect;
                        switch (_eMouseOperation)
                        {
                            case MouseOperation.LeftTop:
                            case MouseOperation.LeftBottom:
                            case MouseOperation.Left:
                                rcNewRect.X += ptOffset.X;
                                rcNewRect.Width -= ptOffset.X;
                                break;
                            case MouseOperation.RightTop:
                            case MouseOperation.RightBottom:
                            case MouseOperation.Right:
                                rcNewRect.Width += ptOffset.X;
                                break;
                        }

                        switch (_eMouseOperation)
                        {
                            case MouseOperation.LeftTop:
                            case MouseOperation.RightTop:
                            case MouseOperation.Top:
                                rcNewRect.Y += ptOffset.Y;
                                rcNewRect.Height -= ptOffset.Y;
                                break;
                            case MouseOperation.RightBottom:
                            case MouseOperation.LeftBottom:
                            case MouseOperation.Bottom:
                                rcNewRect.Height += ptOffset.Y;
                                break;
                        }
                        // A resize that would leave width or height below 1 is ignored, so an edge
                        // cannot be dragged past its opposite edge.
                        if (rcNewRect.Width < 1)
                            return;
                        if (rcNewRect.Height < 1)
                            return;

                        if (_rcRect.Equals(rcNewRect))
                            return;


                        _rcRect = rcNewRect;

                        thisBox.Invalidate();
                    }

                    break;

                case MouseOperation.Rotate:
                    {
                        float dbAngle;

                        // 拖拽线与中心线的形成的角度
                        dbAngle = GetAngleBetweenTwoPointsWithFixedPoint(_ptMouseDown, e.Location, _ptResizeMouseDownCenterOrigin);
                        // Converts radians to degrees with the sign flipped. Example: dragging
                        // from right of the centre to below it gives −π/2, which becomes +90, a
                        // clockwise turn on screen, the same way the mouse moved.
                        dbAngle = (float)(-dbAngle * 180 / Math.PI);

                        _snAngle = EditRotateAngle(_snRotationInitAngle, dbAngle);

                        thisBox.Invalidate();
                    }
                    break;
            }


        }

        /// <summary>
        /// Ends a move, resize or rotation of the rotated frame; the next press starts a new one.
        /// </summary>
        private void RectRotaUp(MouseEventArgs e, PictureBox thisBox)
        {
            if (e.Button != MouseButtons.Left)
                return;
            _eMouseOperation = MouseOperation.None;
            thisBox.Cursor = Cursors.Default;
            thisBox.Invalidate();
        }

        /// <summary>
        /// Draws the rotated frame (_rcRect turned by _snAngle degrees about its centre) with its
        /// eight size handles and the rotate handle above the top edge, and keeps their regions
        /// for the hit tests in RectRotaDown and RectRotaMove.
        /// </summary>
        private void PictureBox2_Paint(object sender, PaintEventArgs e)
        {
            if (rectMode != RectMode.rotaRectangle)
                return;
            // The centre is recomputed on every paint, and RectRotaDown saves it as the fixed
            // pivot when a rotation starts.
            _ptCenter = new PointF(_rcRect.X + _rcRect.Width / 2, _rcRect.Y + _rcRect.Height / 2);
            using (Matrix matrix = new Matrix())
            using (GraphicsPath path = new GraphicsPath())
            using (Pen pen = new Pen(Color.FromArgb(255, 255, 0), 2))
            {
                matrix.RotateAt(_snAngle, _ptCenter);
                path.AddRectangle(_rcRect);
                path.Transform(matrix);
                // The region of the rotated outline is what the body hit tests use, so a press
                // inside the tilted frame starts a move.
                _rgRect = new Region(path);
                e.Graphics.DrawPath(pen, path);
                float l = _rcRect.Left, t = _rcRect.Top, r = _rcRect.Right, b = _rcRect.Bottom;
                // Handle points run LT, Top, RT, Right, RB, Bottom, LB, Left, then the rotate
                // handle 20 px above the top centre. They are turned with the same matrix as the
                // frame. The loop reads handles[i − 1], so LeftTop maps to the first entry and
                // each following anchor value to the next.
                PointF[] handles = { new PointF(l, t), new PointF(_ptCenter.X, t), new PointF(r, t), new PointF(r, _ptCenter.Y),
                    new PointF(r, b), new PointF(_ptCenter.X, b), new PointF(l, b), new PointF(l, _ptCenter.Y), new PointF(_ptCenter.X, t - 20) };
                matrix.TransformPoints(handles);
                for (int i = Anchor.LeftTop; i <= Anchor.Rotate; i++)
                {
                    // Each handle is an axis-aligned 8x8 square centred on its turned point, even
                    // when the frame is tilted. A new region replaces the one from the previous
                    // paint.
                    RectangleF handle = new RectangleF(handles[i - 1].X - 4, handles[i - 1].Y - 4, 8, 8);
                    _rgAnchors[i] = new Region(handle);
                    e.Graphics.FillRectangle(Brushes.Yellow, handle);
                }
            }
        }

        #endregion


    }
}
