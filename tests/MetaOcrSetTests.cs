/*
 * Drives the MetaOcrSet rule dialog and its CharsListSet sub-dialog the way a user would: each
 * test calls the private click handlers through reflection, reads private fields back, and checks
 * the resulting rule string, task tree and message texts. Every dialog is built through Dialog,
 * which sends each message box into the shared messages list, so assertions can check which
 * messages appeared and in what order. Modal windows that a handler opens are answered by a
 * WinForms timer from Answer, which must be started before the blocking click. The last test opens
 * the dialog through MainForm.CreateOcrDialog against a connected InfoSystem and writes the
 * device's stored rule back at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using DevComponents.Editors;
using Dorrovan.SDK2;
using Main;
using MetaOCRSet;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The OCR-rule dialog (MetaOCRSet): each job run through the handlers a click runs, the rule format
    /// it rests on, and the main form's join to the device stand-in.
    /// </summary>
    public class MetaOcrSetTests
    {
        /// <summary>
        /// A two-row task, as the tests use it: TRC carries the task number followed by its row
        /// count, so TRC12 is task 1 with 2 rows. CDS1011,024,0314142 is row 1's character list,
        /// which is read into CharsSelectList1 as the three entries 011, 024 and 0314142.
        /// </summary>
        private const string Task1 = "TRC12;LTP0;TXS10;TXE500;TYS20;TYE400;CHC15;BGT11;HEI110;HEA150;CDS1011,024,0314142;CHC27;BGT20";
        /// <summary>
        /// A one-row task in offset mode (LTP2) that uses the TOS/TOY/TOA items instead of an X/Y
        /// area.
        /// </summary>
        private const string Task2 = "TRC21;LTP2;TOS5;TOY6;TOA0;ANI1-10;ANA110;BGT10";
        /// <summary>
        /// A whole rule: the OCR header, TTC with the task count, one &amp;-separated block per
        /// task, then END. CreateRule must rebuild exactly this text.
        /// </summary>
        private const string Rule2 = "OCR&TTC2&" + Task1 + "&" + Task2 + "&END";

        /// <summary>
        /// Collects the text of every message box in the order it was shown; tests compare whole
        /// sequences, so an extra or missing message fails them.
        /// </summary>
        private readonly List<string> messages = new List<string>();

        /// <summary>
        /// Replacing ShowMsgBox keeps message boxes from opening modally, which would otherwise
        /// block the calling handler forever.
        /// </summary>
        private MetaOcrSet Dialog(string rule) => new MetaOcrSet(rule, "FV", "zh") { ShowMsgBox = (text, caption) => messages.Add(text) };

        /// <summary>
        /// Finds a public or non-public instance method by name and invokes it. A wrong name makes
        /// GetMethod return null and fails with NullReferenceException.
        /// </summary>
        private static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the handler's own exception with its stack trace, so Assert.Throws sees
                // FormatException rather than TargetInvocationException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Never reached; it only lets the catch block end without returning a value.
                throw;
            }
        }

        /// <summary>Runs the handler a click on the control runs.</summary>
        private static void Click(Form form, string handler) => Call(form, handler, null, EventArgs.Empty);

        /// <summary>
        /// Reads only non-public instance fields, which covers the designer controls. A misspelled
        /// name returns null and then fails on GetValue.
        /// </summary>
        private static T F<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        /// <summary>
        /// The dialog's live task list, which every handler edits and CreateRule serializes.
        /// </summary>
        private static List<MetaOcrSetData> Tasks(MetaOcrSet d) => F<List<MetaOcrSetData>>(d, "metaOcrSetDatas");

        /// <summary>
        /// The rule text the dialog would send for its current tasks, built the same way Send, Copy
        /// and Save build it.
        /// </summary>
        private static string Rule(MetaOcrSet d) => (string)Call(d, "CreateRule", Tasks(d));

        private static TreeNodeCollection Tree(Form d) => F<TreeView>(d, "treeView1").Nodes;

        /// <summary>
        /// Selects a top-level task node. The tree and task list share indexes, so index 1 is the
        /// second task.
        /// </summary>
        private static void Select(Form d, int task) => F<TreeView>(d, "treeView1").SelectedNode = Tree(d)[task];

        /// <summary>Answers each modal window (message box, file or list dialog) that opens while the caller blocks.</summary>
        private static Timer Answer(Action<Form> answer)
        {
            // Records each modal form once answered. The timer keeps ticking every 100 ms while a
            // form stays open, and without this set the same form would be answered again.
            var seen = new HashSet<Form>();
            // A WinForms timer ticks on the UI thread through the message loop that the modal
            // dialog runs, so the answer code can touch that dialog directly.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Takes the newest visible modal form not yet answered, so a dialog opened from
                // inside another one is answered before its owner.
                Form open = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !seen.Contains(f));
                if (open != null && seen.Add(open))
                    answer(open);
            };
            // Runs until the caller disposes the returned timer, usually at the end of a using
            // block around the blocking click.
            timer.Start();
            return timer;
        }

        /// <summary>Types the path into a file dialog and presses its Open/Save button.</summary>
        private static Action<Form> FileName(string path) => dialog =>
        {
            // Declared first and assigned after, so the lambda can call itself to walk nested
            // containers.
            Func<Control, IEnumerable<Control>> all = null;
            all = c => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
            // The first editable combo box in the dialog's control tree is taken as the file name
            // box. The accept button then confirms the dialog with that path.
            all(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            ((Button)dialog.AcceptButton).PerformClick();
        };

        /// <summary>
        /// The form a rule takes on the clipboard, in .OTS files and inside the barcode: Base64 of
        /// its ASCII bytes.
        /// </summary>
        private static string Base64(string rule) => Convert.ToBase64String(Encoding.ASCII.GetBytes(rule));

        // ---- the rule format ----

        [Fact]
        public void RuleParse_TakesWholeSetsOnly_AndCreateRuleWritesThemBack()
        {
            using (var d = Dialog(Rule2))
            {
                // A fresh dialog parses the rule it is given, and writing it back yields the same
                // text.
                Assert.Equal(Rule2, Rule(d));
                // A rule with no tasks parses, and it replaces the two tasks with an empty list.
                Assert.True((bool)Call(d, "RuleParse", "OCR&END"));
                Assert.Empty(Tasks(d));
                Assert.Equal("OCR&END", Rule(d));
                Call(d, "RuleParse", Rule2);
                // An unknown item key, TTC1 without a task, a truncated END, a wrong header, and
                // task blocks without TTC must each return false.
                foreach (string bad in new[] { "OCR&TTC1&TRC11;XYZ5&END", "OCR&TTC1&END", "OCR&TTC1&TRC11&EN", "ABC&TTC1&TRC11&END", "OCR&TRC11&TRC21&END" })
                    Assert.False((bool)Call(d, "RuleParse", bad), bad);
                Assert.Equal(Rule2, Rule(d));
            }
        }

        [Fact]
        public void GetCurrentRule_And_SetValueByRule_RoundTrip()
        {
            // A new task has one row and BGT11 and writes only those items.
            Assert.Equal("TRC*1;BGT11", new MetaOcrSetData().GetCurrentRule());
            var data = new MetaOcrSetData();
            // The return value counts the items read: Task1 has 13 semicolon-separated items, from
            // TRC12 to BGT20.
            Assert.Equal(13, data.SetValueByRule(Task1.Replace("TRC1", "TRC*")));
            Assert.Equal(Task1.Replace("TRC1", "TRC*"), data.GetCurrentRule());
            Assert.Equal(new[] { "011", "024", "0314142" }, data.CharsSelectList1);
            Assert.True(data.IsSelectArea());
            var offset = new MetaOcrSetData();
            offset.SetValueByRule("TRC*1;LTP2;TOX5;TOY6;TOA0;ANI1-10;ANA110;BGT10");
            Assert.True(offset.IsSelectOffset());
            Assert.Equal(Task2.Replace("TRC2", "TRC*"), offset.GetCurrentRule());
            // The flag writes every item for all three rows, with -1 for an unset area and offsets
            // and 0 for the rest.
            Assert.Equal("TRC*3;TXS-1;TXE-1;TYS-1;TYE-1;TOS-1;TOY-1;TOA0;BGT11;CHC20;INO20;BGT21;HEI20;HEA20;CGI20;CGA20;CHC30;INO30;BGT31;HEI30;HEA30;CGI30;CGA30",
                new MetaOcrSetData(3).GetCurrentRule(true));
            // A rule that does not start with TRC yields 0.
            Assert.Equal(0, new MetaOcrSetData().SetValueByRule("LTP1;TRC*2"));
            // Two unknown keys after TRC give a negative result (-3) rather than a count.
            Assert.Equal(-3, new MetaOcrSetData().SetValueByRule("TRC*1;XYZ5;ABC1"));
            Assert.Throws<FormatException>(() => new MetaOcrSetData().SetValueByRule("TRC*1;TXSab"));
            Assert.Throws<ArgumentOutOfRangeException>(() => new MetaOcrSetData().SetValueByRule("TRC*1;;BGT11"));
        }

        [Fact]
        public void GetRuleString_FindsTheRuleUnderItsHeader_OrABareRule()
        {
            using (var d = Dialog("OCR&END"))
            {
                // The value sits under its ### header, after the # comment lines; a different
                // header starts the next section.
                string text = "### OTS\n# 名称：x\n#\nAAAA\n#\n### ABC\nBBBB\n";
                Assert.Equal("AAAA", Call(d, "GetRuleString", "OTS", text));
                Assert.Equal("BBBB", Call(d, "GetRuleString", "ABC", text));
                // An absent header yields an empty string, not null.
                Assert.Equal("", Call(d, "GetRuleString", "XYZ", text));
                // With no ### header at all, the first non-comment line is taken and trimmed.
                Assert.Equal("CCCC", Call(d, "GetRuleString", "OTS", "# note\n CCCC \n"));
            }
        }

        // ---- the task tree ----

        [Fact]
        public void Open_ShowsTheRulesTaskTree()
        {
            using (var d = Dialog(Rule2))
            {
                // Task nodes are labelled by position, and each has a general node plus one node
                // per row (two for TRC12).
                Assert.Equal(new[] { "任务1", "任务2" }, Tree(d).Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "通用设置", "第1行设置", "第2行设置" }, Tree(d)[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Contains("任务区域X2: 500", Tree(d)[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                // The CDS node under row 1 holds one child per character-list entry, and its text
                // gives their count (3).
                TreeNode chars = Tree(d)[0].Nodes[1].Nodes.Cast<TreeNode>().Single(n => n.Name == "CDS");
                Assert.Equal("字符匹配: 3", chars.Text);
                Assert.Equal("字符3:数字和AB", chars.Nodes[2].Text);
                Assert.Equal("背景模式: 黑底白字", Tree(d)[1].Nodes[1].Nodes.Cast<TreeNode>().Last().Text);
            }
        }

        [Fact]
        public void Create_StepsThroughThePages_AndFinishingWritesTheTask()
        {
            using (var d = Dialog("OCR&END"))
            {
                // Create opens the edit pages and turns Send off until the task is finished.
                Click(d, "btn_TreeCreate_Click");
                Assert.True(F<GroupBox>(d, "Gp_TaskEdit").Enabled);
                Assert.False(F<ToolStripButton>(d, "ts_OCR_Send").Enabled);
                F<IntegerInput>(d, "Int_LineCount").Value = 2;
                F<CheckBox>(d, "ck_isSelectArea").Checked = true;
                F<IntegerInput>(d, "Int_StartX").Value = 100;
                F<IntegerInput>(d, "Int_EndX").Value = 110;
                F<IntegerInput>(d, "Int_StartY").Value = 50;
                F<IntegerInput>(d, "Int_EndY").Value = 150;
                // The area is only 10 wide (110 - 100); both sides must be at least 20, so the
                // page refuses and stays on tab 0.
                Click(d, "Btn_Next0_Click");
                Assert.Contains("选定区域非法,右边界-左边界 以及 下边界-上边界 的值均不能小于20", messages);
                Assert.Equal(0, F<DevComponents.DotNetBar.TabControl>(d, "tabControl1").SelectedTabIndex);
                F<IntegerInput>(d, "Int_EndX").Value = 300;
                // With EndX at 300, the width is 200 and the height 100, so the first page passes.
                Click(d, "Btn_Next0_Click");
                Assert.Equal(1, F<DevComponents.DotNetBar.TabControl>(d, "tabControl1").SelectedTabIndex);
                F<IntegerInput>(d, "int_CharsCount1").Value = 8;
                F<CheckBox>(d, "ck_Row1Angle").Checked = true;
                // An angle of 350 with a range of 20 is written as ANI1-30 and ANA110, that is 330
                // and 370 brought into -30..10 by subtracting 360.
                F<IntegerInput>(d, "int_Row1Angle").Value = 350;
                F<IntegerInput>(d, "int_Row1AngleRange").Value = 20;
                Click(d, "Btn_Next1_Click");
                Assert.Equal(2, F<DevComponents.DotNetBar.TabControl>(d, "tabControl1").SelectedTabIndex);
                F<IntegerInput>(d, "int_CharsCount2").Value = 4;
                F<CheckBox>(d, "ck_Row2Height").Checked = true;
                F<IntegerInput>(d, "int_RowMinHeight2").Value = 30;
                // The maximum height (20) is below the minimum (30); the expected rule shows both
                // written as 30.
                F<IntegerInput>(d, "int_RowMaxHeight2").Value = 20;
                // On the last row page, Next finishes the task, adds it to the tree and enables
                // Send.
                Click(d, "Btn_Next2_Click");
                Assert.Contains("编辑完成", messages);
                Assert.Equal("OCR&TTC1&TRC12;LTP0;TXS100;TXE300;TYS50;TYE150;ANI1-30;ANA110;CHC18;BGT11;ANI210;ANA210;CHC24;BGT21;HEI230;HEA230&END", Rule(d));
                Assert.Equal("第2行设置", Tree(d)[0].Nodes[2].Text);
                Assert.True(F<ToolStripButton>(d, "ts_OCR_Send").Enabled);
            }
        }

        [Fact]
        public void Edit_LoadsTheTaskIntoThePages_AndKeepsWhatIsNotChanged()
        {
            using (var d = Dialog(Rule2))
            {
                // Edit needs a selected task node, or it only shows a message.
                Click(d, "Btn_TreeEdit_Click");
                Assert.Contains("请先选中任务", messages);
                Select(d, 1);
                Click(d, "Btn_TreeEdit_Click");
                Assert.True(F<CheckBox>(d, "ck_Row1Angle").Checked);
                Click(d, "Btn_Next0_Click");
                // Task 2 has one row, so Next on page 1 finishes it. The expected suffix shows the
                // offset items are not kept through the pages.
                Click(d, "Btn_Next1_Click");
                Assert.EndsWith("&TRC21;ANI1-10;ANA110;BGT10&END", Rule(d));
                Select(d, 0);
                Click(d, "Btn_TreeEdit_Click");
                // Editing loads the row count from TRC12 and the area from TXE500 into the
                // controls.
                Assert.Equal(2, F<IntegerInput>(d, "Int_LineCount").Value);
                Assert.Equal(500, F<IntegerInput>(d, "Int_EndX").Value);
                Assert.True(F<CheckBox>(d, "ck_Row1Height").Checked);
                F<IntegerInput>(d, "Int_StartX").Value = 40;
                Click(d, "Btn_Next0_Click");
                Click(d, "Btn_Next1_Click");
                Click(d, "Btn_Next2_Click");
                Assert.StartsWith("OCR&TTC2&TRC12;LTP0;TXS40;TXE500;", Rule(d));
                // The row character list is kept even though its page was only stepped through.
                Assert.Contains("CDS1011,024,0314142;", Rule(d));
            }
        }

        [Fact]
        public void Delete_And_DeleteAll()
        {
            using (var d = Dialog(Rule2))
            {
                // Delete without a selected task only shows a message.
                Click(d, "btn_TreeDel_Click");
                Assert.Contains("请先选中任务", messages);
                Select(d, 1);
                Click(d, "btn_TreeDel_Click");
                // Removing task 2 lowers TTC to 1.
                Assert.Equal("OCR&TTC1&" + Task1 + "&END", Rule(d));
                Assert.Single(Tree(d));
                Click(d, "btl_TreeDelAll_Click");
                Assert.Equal("OCR&END", Rule(d));
                Assert.Empty(Tree(d));
            }
        }

        [Fact]
        public void MoveUpAndDown_ReorderTheTasks_AndAtMostEightAreMade()
        {
            string three = "OCR&TTC3&TRC11;CHC11;BGT11&TRC21;CHC12;BGT11&TRC31;CHC13;BGT11&END";
            using (var d = Dialog(three))
            {
                Select(d, 2);
                // Up on the last task swaps it with the one above: [1,2,3] becomes [1,3,2].
                Click(d, "btn_TreeUp_Click");
                Assert.Equal(new[] { 1, 3, 2 }, Tasks(d).Select(t => t.CharsCount1));
                Select(d, 0);
                // Down on the first task swaps it with the second: [1,3,2] becomes [3,1,2].
                Click(d, "btn_TreeDown_Click");
                Assert.Equal(new[] { 3, 1, 2 }, Tasks(d).Select(t => t.CharsCount1));
                Select(d, 0);
                // Up on the first task and Down on the last do nothing, so the order stays
                // [3,1,2].
                Click(d, "btn_TreeUp_Click");
                Select(d, 2);
                Click(d, "btn_TreeDown_Click");
                Assert.Equal(new[] { 3, 1, 2 }, Tasks(d).Select(t => t.CharsCount1));
                // Node labels follow position, not the task, so the third node still reads task 3.
                Assert.Equal("任务3", Tree(d)[2].Text);
                // A child node is not a task, so Up refuses with the same message as having no
                // selection.
                F<TreeView>(d, "treeView1").SelectedNode = Tree(d)[1].Nodes[0];
                Click(d, "btn_TreeUp_Click");
                Assert.Contains("请先选中任务", messages);
            }
            string eight = "OCR&TTC8&" + string.Join("&", Enumerable.Range(1, 8).Select(i => $"TRC{i}1;BGT11")) + "&END";
            using (var d = Dialog(eight))
            {
                // Create refuses a ninth task and leaves the list at eight.
                Click(d, "btn_TreeCreate_Click");
                Assert.Contains("最多八个任务", messages);
                Assert.Equal(8, Tasks(d).Count);
            }
        }

        // ---- per-row character lists ----

        [Fact]
        public void CharsListSet_AddModifyDeleteClear_AndOkWritesTheList()
        {
            var list = new List<string> { "051" };
            using (var set = new CharsListSet(list))
            {
                F<IntegerInput>(set, "int_CharsIndex").Value = 3;
                F<CheckBox>(set, "ck_low").Checked = false;
                F<CheckBox>(set, "ck_Up").Checked = false;
                F<CheckBox>(set, "ck_Diy").Checked = true;
                // Custom characters with digits still checked give entry 0316162 for position 3;
                // the label lists digits and the letters a and b.
                F<TextBox>(set, "tb_Diy").Text = "a1 b1";
                Click(set, "btn_AddRule_Click");
                Assert.Equal(new[] { "第3字符:数字和ab", "第5字符:数字" }, Tree(set).Cast<TreeNode>().Select(n => n.Text));
                // Entries start with their two-digit position and are kept sorted by it, so
                // position 3 comes before the existing 051.
                Assert.Equal(new[] { "0316162", "051" }, F<List<string>>(set, "editCharsList"));
                F<CheckBox>(set, "ck_Diy").Checked = false;
                F<CheckBox>(set, "ck_Num").Checked = false;
                // With no character class checked, Add adds nothing and the tree keeps two
                // entries.
                Click(set, "btn_AddRule_Click");
                Assert.Equal(2, Tree(set).Count);
                F<CheckBox>(set, "ck_Up").Checked = true;
                F<IntegerInput>(set, "int_CharsIndex").Value = 12;
                Click(set, "btn_AddRule_Click");
                F<IntegerInput>(set, "int_CharsIndex").Value = 3;
                // Adding at a position already present replaces that entry, so 0316162 becomes
                // 034; position 12 gives 124.
                Click(set, "btn_AddRule_Click");
                Assert.Equal(new[] { "034", "051", "124" }, F<List<string>>(set, "editCharsList"));
                Assert.Equal(new[] { "051" }, list);
                F<TreeView>(set, "treeView1").SelectedNode = Tree(set)[1];
                // Removes the selected second entry, 051, before OK copies the remaining two into
                // the caller's list.
                Click(set, "btn_DeleteRule_Click");
                Click(set, "btn_OK_Click");
                Assert.Equal(new[] { "034", "124" }, list);
                // Clear empties the tree, and the next OK empties the caller's list too.
                Click(set, "Btn_ClearRule_Click");
                Assert.Empty(Tree(set));
                Click(set, "btn_OK_Click");
                Assert.Empty(list);
            }
        }

        [Fact]
        public void RowCharsButton_OpensCharsListSet_AndOkCountsTheEntries()
        {
            using (var d = Dialog("OCR&END"))
            using (Answer(set =>
            {
                F<IntegerInput>(set, "int_CharsIndex").Value = 2;
                F<Button>(set, "btn_AddRule").PerformClick();
                F<Button>(set, "btn_OK").PerformClick();
            }))
            {
                Click(d, "btn_TreeCreate_Click");
                Click(d, "Btn_Next0_Click");
                // Blocks until the Answer callback presses OK; the count label then shows one
                // entry.
                Click(d, "btn_CharsSelectlist1_Click");
                Assert.Equal("字符输出匹配：1项", F<Label>(d, "lab_CharsSelectlist1").Text);
                Click(d, "Btn_Next1_Click");
                // The row-1 list is written as CDS1 followed by its single entry, 027.
                Assert.Equal("OCR&TTC1&TRC11;BGT11;CDS1027&END", Rule(d));
            }
        }

        // ---- the device, the clipboard and files ----

        [Fact]
        public void Query_ShowsTheDevicesRule_OrSaysWhyNot()
        {
            using (var d = Dialog("OCR&END"))
            {
                var asked = new List<string>();
                string reply = Rule2;
                bool ok = true;
                // Stands in for the device link: it records each command and returns the chosen
                // reply and success flag.
                d.SendAndReceive = (string cmd, string value, string type, ref string answer) => { asked.Add(cmd + " " + type); answer = reply; return ok; };
                Click(d, "ts_OCR_Query_Click");
                // Query asks for the OTS value with a Get.
                Assert.Equal(new[] { "OTS Get" }, asked);
                Assert.Equal(2, Tree(d).Count);
                reply = "OCR&TTC1&TRC11;XYZ1&END";
                Click(d, "ts_OCR_Query_Click");
                ok = false;
                Click(d, "ts_OCR_Query_Click");
                Assert.Equal(new[] { "OCR规则指令解析失败！", "OCR规则指令查询失败！请检查设备连接是否正确。" }, messages);
                Assert.Equal(Rule2, Rule(d));
            }
        }

        [Fact]
        public void Send_AsksForConfirmation_ThenDownloadsTheRule()
        {
            using (var d = Dialog(Rule2))
            {
                var sent = new List<string>();
                var changed = new List<string>();
                d.SendAndReceive = (string cmd, string value, string type, ref string answer) => { sent.Add($"{cmd} {type} {value}"); return true; };
                d.DValueChanged = (cmd, value) => changed.Add(cmd + "=" + value);
                // The confirmation window is cancelled, so nothing is sent.
                using (Answer(box => box.DialogResult = DialogResult.Cancel))
                    Click(d, "ts_OCR_Send_Click");
                Assert.Empty(sent);
                using (Answer(box => box.DialogResult = DialogResult.OK))
                    Click(d, "ts_OCR_Send_Click");
                // After OK, the full rule is sent once as an OTS Download, and DValueChanged
                // reports the new OTS value.
                Assert.Equal(new[] { "OTS Download " + Rule2 }, sent);
                Assert.Equal(new[] { "OTS=" + Rule2 }, changed);
                Assert.Equal(new[] { "OCR规则指令下载成功！" }, messages);
            }
        }

        [Fact]
        public void CopyAndPaste_CarryTheRuleAsText()
        {
            using (var d = Dialog(Rule2))
            {
                Click(d, "ts_OCR_Copyedit_Click");
                string text = Clipboard.GetText();
                // The copied text starts with the ### OTS header that GetRuleString looks for,
                // followed by the Base64 rule and a text rendering of the tree.
                Assert.StartsWith("### OTS", text);
                Assert.Contains(Base64(Rule2), text);
                Assert.Contains("|__第1行设置", text);
                Click(d, "btl_TreeDelAll_Click");
                // Paste reads that text back, restoring both tasks after Delete All.
                Click(d, "ts_OCR_Paste_Click");
                Assert.Equal(Rule2, Rule(d));
                Assert.Equal(2, Tree(d).Count);
                // Text that is not Base64 gives a read failure; a well-formed rule with TTC1 and
                // no task gives a parse failure. Both leave the tasks as they are.
                Clipboard.SetText("not base64!");
                Click(d, "ts_OCR_Paste_Click");
                Clipboard.SetText(Base64("OCR&TTC1&END"));
                Click(d, "ts_OCR_Paste_Click");
                Assert.Equal(new[] { "OCR规则代码已复制，粘贴可显示相关规则", "数据读取失败，请查看剪切板是否正常", "指令解析失败" }, messages);
                Assert.Equal(Rule2, Rule(d));
            }
        }

        [Fact]
        public void SaveAndOpen_AnOtsFile()
        {
            // A unique temp path, so runs cannot clash, and it is removed in the finally block.
            string path = Path.Combine(Path.GetTempPath(), "ocr-" + Guid.NewGuid().ToString("N") + ".OTS");
            try
            {
                using (var d = Dialog(Rule2))
                {
                    using (Answer(FileName(path)))
                        Click(d, "ts_OCR_Save_Click");
                    // The file holds only the Base64 rule, without the header used on the
                    // clipboard.
                    Assert.Equal(Base64(Rule2), File.ReadAllText(path));
                    Click(d, "btl_TreeDelAll_Click");
                    using (Answer(FileName(path)))
                        Click(d, "ts_OCR_Open_Click");
                    Assert.Equal(Rule2, Rule(d));
                    // Overwrites the file with text that is not the saved rule, so opening it
                    // fails with a message and keeps the loaded tasks.
                    File.WriteAllText(path, "QUJD");
                    using (Answer(FileName(path)))
                        Click(d, "ts_OCR_Open_Click");
                    Assert.Equal(new[] { "OCR规则代码配置文件已保存！", "OCR规则代码配置文件读取失败！" }, messages);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Images_GetOpenBrowseDeleteAndZoom()
        {
            string png = Path.Combine(Path.GetTempPath(), "ocr-" + Guid.NewGuid().ToString("N") + ".png");
            new Bitmap(320, 240).Save(png, System.Drawing.Imaging.ImageFormat.Png);
            try
            {
                using (var d = Dialog("OCR&END"))
                {
                    bool have = false;
                    // The ImageGet result follows the have flag: false gives the no-last-image
                    // message, and true gives a 1280 x 960 frame.
                    d.ImageGet = (out Bitmap image, int type) => { image = have ? new Bitmap(1280, 960) : null; return have; };
                    Label shown = F<Label>(d, "lab_ImageSequence");
                    Click(d, "ts_OCR_Image_Click");
                    Assert.Equal(new[] { "无最近一次图像！" }, messages);
                    have = true;
                    Click(d, "ts_OCR_Image_Click");
                    Assert.Equal("1280,960", F<Label>(d, "lab_ImageSize").Text);
                    using (Answer(FileName(png)))
                        Click(d, "ts_OCR_OpenImage_Click");
                    Assert.Equal("2/2", shown.Text);
                    Assert.Equal("320,240", F<Label>(d, "lab_ImageSize").Text);
                    Click(d, "btn_NextImage_Click");
                    Assert.Equal("1/2", shown.Text);
                    Click(d, "btn_LastImage_Click");
                    Assert.Equal("2/2", shown.Text);
                    // With two images, each browse button moves to the other one, so this leaves
                    // the 1280-wide image shown; 896 is 70% of 1280.
                    Click(d, "btn_LastImage_Click");
                    PictureBox box = F<PictureBox>(d, "pictureBox");
                    Assert.Equal(896, box.Width);
                    Click(d, "btn_ZoomIn_Click");
                    // Zoom in goes to 100% (1280); two zoom outs end at 50%, which gives 640.
                    Assert.Equal(1280, box.Width);
                    Click(d, "btn_ZoomOut_Click");
                    Click(d, "btn_ZoomOut_Click");
                    Assert.Equal("50%", F<ComboBox>(d, "cbo_Img_Ratio").Text);
                    Assert.Equal(640, box.Width);
                    Click(d, "Btn_DeleteImage_Click");
                    Assert.Equal("1/1", shown.Text);
                    // Deleting the last image clears the picture box, and the counter shows 0/0.
                    Click(d, "Btn_DeleteImage_Click");
                    Assert.Equal("0/0", shown.Text);
                    Assert.Null(box.Image);
                }
            }
            finally
            {
                File.Delete(png);
            }
        }

        [Fact]
        public void AreaSelect_DraggingOnTheImageSetsTheTaskArea()
        {
            using (var d = Dialog("OCR&END"))
            {
                var size = new Size(640, 480);
                d.ImageGet = (out Bitmap image, int type) => { image = new Bitmap(size.Width, size.Height); return true; };
                Click(d, "ts_OCR_Image_Click");
                // Area select is refused until SetImageSize tells the dialog the full frame size,
                // which is 640 x 480 here.
                Click(d, "Btn_AreaSelect_Click");
                Assert.Equal(new[] { "仅当显示图像是原图时，支持框选操作" }, messages);
                d.SetImageSize(640, 480);
                Click(d, "Btn_AreaSelect_Click");
                Assert.True(F<CheckBox>(d, "ck_isSelectArea").Checked);
                PictureBox overlay = F<PictureBox>(d, "pictureBox2");
                // The overlay is drawn at 70% of 640, which is 448.
                Assert.Equal(448, overlay.Width);
                // A drag from (44, 33) to (224, 168) in overlay pixels.
                Call(d, "pictureBox2_MouseDown", overlay, new MouseEventArgs(MouseButtons.Left, 1, 44, 33, 0));
                Call(d, "pictureBox2_MouseMove", overlay, new MouseEventArgs(MouseButtons.Left, 0, 224, 168, 0));
                Assert.NotNull(overlay.Image);
                // Releasing the mouse scales the rectangle back by 1/0.7 and truncates: 44 becomes
                // 62 and 33 becomes 47, while 224 and 168 come out as 319 and 239.
                Call(d, "pictureBox2_MouseUp", overlay, new MouseEventArgs(MouseButtons.Left, 1, 224, 168, 0));
                Assert.Equal(new[] { 62, 319, 47, 239 }, new[] { "Int_StartX", "Int_EndX", "Int_StartY", "Int_EndY" }.Select(n => F<IntegerInput>(d, n).Value));
            }
        }

        [Fact]
        public void Debug_HandsTheRequestToTheHost()
        {
            using (var d = Dialog("OCR&END"))
            {
                var asked = new List<int>();
                // Debug only passes the request type to the host, 0 for this button.
                d.OcrDebug = type => asked.Add(type);
                Click(d, "ts_OCR_Debug_Click");
                Assert.Equal(new[] { 0 }, asked);
            }
        }

        // ---- the main form's join ----

        [Fact]
        public void OcrButton_OpensOnTheDevicesRule_AndQuerySendImageAndBarcodeReachTheDevice()
        {
            using (var socket = Device.Connect())
            {
                var info = new InfoSystem(socket);
                Assert.True(info.DeviceConnect());
                string stored = info.SendCommand("OTS", "", CommandTypes.Get).Value;
                string sent = Rule2;
                var log = new List<string>();
                // The main form builds the dialog on the device's current rule and reports changes
                // through the log callback.
                using (var d = MainForm.CreateOcrDialog(info, log.Add))
                using (Answer(box => box.DialogResult = DialogResult.OK))
                {
                    Assert.Equal(stored, Rule(d));
                    Call(d, "RuleParse", sent);
                    // Send writes the rule to the device, which a fresh Get confirms, and the
                    // change is logged as OCR OTS = rule.
                    Click(d, "ts_OCR_Send_Click");
                    Assert.Equal(sent, info.SendCommand("OTS", "", CommandTypes.Get).Value);
                    Assert.Contains("OCR OTS = " + sent, log);
                    Call(d, "RuleParse", "OCR&END");
                    Click(d, "ts_OCR_Query_Click");
                    Assert.Equal(sent, Rule(d));
                    // A second dialog opened from the main form starts on the rule that was just
                    // sent.
                    using (var again = MainForm.CreateOcrDialog(info, log.Add))
                        Assert.Equal(sent, Rule(again));

                    Click(d, "ts_OCR_Image_Click");
                    Assert.Equal($"{info.ImageSize.Width},{info.ImageSize.Height}", F<Label>(d, "lab_ImageSize").Text);
                    // The image comes from the device at full size, so area select is accepted
                    // here without SetImageSize.
                    Click(d, "Btn_AreaSelect_Click");
                    Assert.True(F<CheckBox>(d, "ck_isSelectArea").Checked);

                    var make = d.BarcodeGet;
                    Bitmap made = null;
                    // Wraps the main form's barcode maker so the test can keep the bitmap it
                    // produces.
                    d.BarcodeGet = (stream, cmd) => made = make(stream, cmd);
                    Click(d, "ts_OCR_CopyBarcode_Click");
                    // The barcode encodes the same Base64 rule that is used in files, and copying
                    // it also puts the image on the clipboard.
                    Assert.Equal(Base64(sent), new ZXing.BarcodeReader().Decode(made).Text);
                    Assert.True(Clipboard.ContainsImage());

                    Click(d, "ts_OCR_Debug_Click");
                    Assert.Contains("OCR debug 0", log);
                    // Writes the stored rule back, so the device is left as it was found.
                    info.SendCommand("OTS", stored, CommandTypes.Download);
                }
            }
        }
    }
}
