/*
 * Dialog that edits a list of per-position character rules for OCR output matching. The
 * constructor copies the caller's list into a working list. The add, delete and clear buttons
 * change only that copy, and each one rebuilds the tree view from it. The OK button writes the
 * copy back into the caller's list object. Each rule string holds a two-digit position, one digit
 * whose bits select digits (1), lowercase (2) and uppercase (4), then each extra allowed character
 * as two hex digits: position 3 with digits and uppercase plus '-' gives "03" + "5" + "2D" =
 * "0352D".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;



namespace MetaOCRSet
{
    public partial class CharsListSet : Form
    {
        /// <summary>
        /// Working copy that the buttons edit; it stays sorted by position with at most one rule
        /// per position as long as the incoming list is.
        /// </summary>
        private List<string> editCharsList = new List<string>();//新设置的字符表
        /// <summary>
        /// The caller's own list, changed only in place by the OK button, so closing the dialog any
        /// other way leaves it as it was.
        /// </summary>
        private List<string> currrentCharsList;
        public CharsListSet(List<string> charsList)
        {
            InitializeComponent();

            this.currrentCharsList = charsList;
            this.editCharsList.AddRange(this.currrentCharsList.ToArray());

            this.ReLoadTreeView();
        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            // Clearing and refilling the same object, rather than assigning a new list, lets the
            // caller see the result through the reference it passed in.
            this.currrentCharsList.Clear();
            this.currrentCharsList.AddRange(editCharsList.ToArray());
        }

        /// <summary>
        /// 增加、修改一条字符规则
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_AddRule_Click(object sender, EventArgs e)
        {
            string strMask = string.Empty;//允许字符
            //检测是否自定义字符
            if (ck_Diy.Checked)
            {
                // Spaces are dropped, then only characters with codes 33 through 125 are kept and
                // written back into the text box, so the user sees the filtered text.
                strMask = tb_Diy.Text.Replace(" ", "");
                tb_Diy.Text = string.Empty;
                foreach (char c in strMask)
                {
                    if (c > 32 && c < 126)
                    {
                        tb_Diy.Text += c.ToString();
                    }
                }
                strMask = tb_Diy.Text;
                strMask = tb_Diy.Text;
                //去掉已由数字、小写、大写选项包含的自定义字符
                string strOldMask = "";
                // Characters already covered by a checked class are skipped, and each kept
                // character is appended to strOldMask so repeats appear once; with digits checked,
                // "a1a2b" becomes "ab".
                if (ck_Num.Checked) strOldMask += "0123456789";
                if (ck_low.Checked) strOldMask += "abcdefghijklmnopqrstuvwxyz";
                if (ck_Up.Checked) strOldMask += "abcdefghijklmnopqrstuvwxyz".ToUpper();
                string strNewMask = "";
                foreach (char c in strMask)
                {
                    if (!strOldMask.Contains(c))
                    {
                        strOldMask += c.ToString();
                        strNewMask += c.ToString();
                    }
                }
                strMask = strNewMask;
            }
            // Bit mask of the checked classes: digits 1, lowercase 2, uppercase 4, so all three
            // give 7.
            int nCharsMask = 0;//匹配方式
            if (ck_Num.Checked)
            {
                nCharsMask += 1;
            }
            if (ck_low.Checked)
            {
                nCharsMask += 2;
            }
            if (ck_Up.Checked)
            {
                nCharsMask += 4;
            }
            // A rule that would allow no character is not added.
            if (nCharsMask == 0 && strMask.Length == 0) return;
            //生成设置
            string strRule = int_CharsIndex.Value.ToString("D2");  //当前第位
            strRule +=  nCharsMask.ToString();				    //匹配模式
            //字符掩码
            if (strMask.Length > 0)
            {
                foreach(char c in strMask)
                {
                    // Each custom character is stored as its byte value in two hex digits, which
                    // HexToString turns back into text for display.
                    strRule += ((byte)c).ToString("X2");
                }
            }
            //首先检测是否已有设置
            for (int i = 0; i < editCharsList.Count; i++)
            {
                // Stops at the first rule whose position is at or past the new one: an equal
                // position is replaced and a higher one gets the new rule inserted before it; if
                // none is found the rule is appended, keeping the order.
                int iPos = int.Parse(editCharsList[i].Substring(0, 2));
                if (int_CharsIndex.Value <= iPos)
                {
                    if (iPos == int_CharsIndex.Value)
                    {
                        this.editCharsList[i] = strRule;
                        ReLoadTreeView();
                    }
                    else
                    {
                        this.editCharsList.Insert(i, strRule);
                        ReLoadTreeView();
                    }
                    return;
                }
            }
           
            this.editCharsList.Add(strRule);
            ReLoadTreeView();
            
        }

        /// <summary>
        /// 删除一条规则
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_DeleteRule_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            if (node == null) return;
            if (node.Index < 0) return;
            // Node indexes match list indexes because ReLoadTreeView adds one node per entry in
            // list order.
            editCharsList.RemoveAt(node.Index);
            ReLoadTreeView();
            
        }

        /// <summary>
        /// 重新加载树型显示
        /// </summary>
        private void ReLoadTreeView()
        { 
            treeView1.Nodes.Clear();
            string str;
            foreach (string s in editCharsList)
            {
                int index = int.Parse(s.Substring(0, 2));
                str = Language.GetString("第") + index.ToString() + Language.GetString("字符:");
                int nCharsMask = int.Parse(s.Substring(2, 1));
                // Mask 0 matches no case, so a rule with only custom characters shows just those.
                switch (nCharsMask)
                {
                    case 1:
                        str += Language.GetString("数字");
                        break;
                    case 2:
                        str += Language.GetString("小写字母");
                        break;
                    case 3:
                        str += Language.GetString("数字,小写字母");
                        break;
                    case 4:
                        str += Language.GetString("大写字母");
                        break;
                    case 5:
                        str += Language.GetString("大写字母,数字");
                        break;
                    case 6:
                        str += Language.GetString("大写字母，小写字母");
                        break;
                    case 7:
                        str += Language.GetString("字母,数字");
                        break;
                }
                if (s.Length > 3)
                {
                    // The joining word is added only when a class mask comes before the custom
                    // characters.
                    str += (nCharsMask != 0?Language.GetString("和"):"") + HexToString(s.Substring(3));
                }
                TreeNode newnode = new TreeNode();
                newnode.Name = "Char" + index.ToString();
                newnode.Text = str;
                treeView1.Nodes.Add(newnode);
            }
        }

        /// <summary>
        /// 转换16进制字符串为字符
        /// </summary>
        /// <param name="strHex"></param>
        /// <returns></returns>
        private string HexToString(string strHex)
        {
            // Reads two hex digits at a time; an odd trailing digit is ignored, input shorter than
            // two digits gives an empty string, and a zero byte shows as a space, so "2D41" gives
            // "-A".
            string str = "";
            if (strHex.Length > 1)
            {
                string[] strtmp = new string[strHex.Length / 2];//字符串
                byte[] bytes = new byte[strtmp.Length];//字节数组
                
                for (int i = 0; i < strtmp.Length; i++)
                {
                    strtmp[i] = strHex.Substring(i * 2, 2);
                    bytes[i] = Convert.ToByte(strtmp[i], 16);
                    if (bytes[i] == 0)
                    {
                        bytes[i] = 32;
                    }
                }
                str = bytes.Aggregate(str, (current, t) => current + ((char) t).ToString());
            }
            return str;
        }

        /// <summary>
        /// 清空所有规则
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_ClearRule_Click(object sender, EventArgs e)
        {
            // Only the working copy is emptied; the caller's list changes only if OK is pressed
            // afterwards.
            editCharsList.Clear();
            treeView1.Nodes.Clear();
        }

        //自定义字符
        private void ck_Diy_CheckedChanged(object sender, EventArgs e)
        {
            // btn_AddRule_Click also reads the text box only while this option is checked.
            tb_Diy.Enabled = ck_Diy.Checked;
        }

    }
}
