/*
 * Builds each setting control of ItemSetCtrlLibrary in code and works it through its child
 * controls, found with Part, the way a user would: typing, spinning, switching, then pressing the
 * confirm button where there is one. Changes records Value at each ValueChanged, so each test can
 * tell when an edit becomes the control's value and when it is only shown. The last test starts
 * the Device, connects MainForm through its toolbar, and checks through a second SDK connection
 * that an edited row reaches the device.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using DevComponents.Editors;
using Dorrovan.SDK2;
using ItemSetCtrlLibrary;
using Main;
using Xunit;

namespace Tests
{
    /// <summary>The nine setting controls of ItemSetCtrlLibrary, each used as the user does: edit, then 确认 where there is one.</summary>
    public class SettingCtrlTests
    {
        /// <summary>
        /// Single throws unless exactly one direct child has the type, so a changed layout fails
        /// the test at once.
        /// </summary>
        private static T Part<T>(Control ctrl) where T : Control => ctrl.Controls.OfType<T>().Single();

        /// <summary>Counts ValueChanged.</summary>
        private static List<string> Changes(ItemSetCtrl ctrl)
        {
            var changes = new List<string>();
            // Value is read inside the handler, so each entry is the value right after that
            // change.
            ctrl.ValueChanged += (s, e) => changes.Add(ctrl.Value);
            return changes;
        }

        [Fact]
        public void BlockValue_TypedTextIsTakenOnConfirm_AndRestoreShowsTheOldText()
        {
            var ctrl = new BlockValueSetCtrl("abc", "def");
            var changes = Changes(ctrl);
            var box = Part<TextBox>(ctrl);
            Assert.Equal("abc", box.Text);
            box.Text = "xyz";
            // Typing alone does not change Value; only the confirm click commits the text.
            Assert.Equal("abc", ctrl.Value);
            Part<ButtonX>(ctrl).PerformClick();
            Assert.Equal(new[] { "xyz" }, changes);
            Assert.True(ctrl.IsModified);
            ctrl.Restore();
            Assert.Equal("abc", box.Text);
            Assert.False(ctrl.IsModified);
            ctrl.RestoreDefault();
            Assert.Equal("def", box.Text);
        }

        [Fact]
        public void BlockValue_TextNotMatchingTheRegexDisablesConfirm()
        {
            var ctrl = new BlockValueSetCtrl("12", "12") { RegexString = "^[0-9]+$" };
            var box = Part<TextBox>(ctrl);
            var button = Part<ButtonX>(ctrl);
            box.Text = "1a";
            Assert.False(button.Enabled);
            // The test expects confirm to be enabled for digits padded with spaces.
            box.Text = " 34 ";
            Assert.True(button.Enabled);
        }

        [Fact]
        public void BoolValue_SwitchWritesOneOrZero_AndMeaningIsTheSwitchText()
        {
            // The third argument pairs each value with its switch text as "value:text", separated
            // by '|'.
            var ctrl = new BoolValueSetCtrl("1", "1", "1:开|0:关");
            var changes = Changes(ctrl);
            var sw = Part<SwitchButton>(ctrl);
            Assert.True(sw.Value);
            Assert.Equal("开", sw.Text);
            // The switch has no confirm button: flipping it raises ValueChanged at once with "0".
            sw.Value = false;
            Assert.Equal(new[] { "0" }, changes);
            Assert.Equal("关", sw.Text);
            Assert.Equal("关", ctrl.MeaningOfValue("0"));
            Assert.Equal("开", ctrl.MeaningOfValue("1"));
            Assert.Equal("0", ctrl.ActualValue(ctrl.Value));
            ctrl.Restore();
            Assert.True(sw.Value);
            Assert.False(ctrl.IsModified);
        }

        [Fact]
        public void Cmb_ChosenMeaningStoresItsKeyOnConfirm()
        {
            var list = new Dictionary<string, string> { { "A", "Alpha" }, { "B", "Beta" } };
            var ctrl = new CmbSetCtrl("B", "A", list);
            var changes = Changes(ctrl);
            var combo = Part<ComboBoxEx>(ctrl);
            Assert.Equal("Beta", combo.Text);
            combo.SelectedIndex = 0;
            Part<ButtonX>(ctrl).PerformClick();
            Assert.Equal(new[] { "A" }, changes);
            Assert.Equal("Alpha", ctrl.MeaningOfValue("A"));
            // A key that is not in the list has the meaning "未知".
            Assert.Equal("未知", ctrl.MeaningOfValue("Z"));
            ctrl.Restore();
            Assert.Equal("Beta", combo.Text);
        }

        [Fact]
        public void Command_CheckedBoxIsTheModification_AndRestoreUnchecksIt()
        {
            var ctrl = new CommandCtrl();
            var changes = Changes(ctrl);
            Part<CheckBoxX>(ctrl).Checked = true;
            Assert.Single(changes);
            Assert.True(ctrl.IsModified);
            ctrl.Restore();
            Assert.False(ctrl.Checked);
            Assert.False(ctrl.IsModified);
            // Restore raises ValueChanged a second time when it unchecks the box.
            Assert.Equal(2, changes.Count);
        }

        [Fact]
        public void HexString_TypedHexIsStoredWithPrefix_AndActualValueIsItsText()
        {
            // The arguments are value, default, and the least and most byte counts; the box shows
            // the hex without its 0x prefix.
            var ctrl = new HexStringSetCtrl("0x4142", "0x00", "1", "4");
            var changes = Changes(ctrl);
            var box = Part<TextBox>(ctrl);
            Assert.Equal("4142", box.Text);
            box.Text = "434445";
            Part<ButtonX>(ctrl).PerformClick();
            Assert.Equal(new[] { "0x434445" }, changes);
            // ActualValue turns each pair of hex digits into one char: 43 44 45 give "CDE".
            Assert.Equal("CDE", ctrl.ActualValue(ctrl.Value));
            box.Text = "44546";
            Part<ButtonX>(ctrl).PerformClick();
            // An odd number of digits gets a leading zero: five digits "44546" become "044546",
            // three bytes.
            Assert.Equal("0x044546", ctrl.Value);
            Assert.Equal("\u0004EF", ctrl.ActualValue(ctrl.Value));
            Assert.Equal("NULL", ctrl.MeaningOfValue(""));
            box.Text = "A";
            Part<ButtonX>(ctrl).PerformClick();
            Assert.Equal("0x0A", ctrl.Value);
            ctrl.RestoreDefault();
            Assert.Equal("00", box.Text);
        }

        [Fact]
        public void HexString_LengthOutsideTheByteRangeOrNonHexDisablesConfirm()
        {
            var ctrl = new HexStringSetCtrl("0x41", "0x41", "2", "3");
            var box = Part<TextBox>(ctrl);
            var button = Part<ButtonX>(ctrl);
            // With a range of 2 to 3 bytes, "41" is one byte and "4142434" pads to four, so both
            // are refused, as is the non-hex "41GG".
            box.Text = "41";
            Assert.False(button.Enabled);
            box.Text = "4142434";
            Assert.False(button.Enabled);
            box.Text = "41GG";
            Assert.False(button.Enabled);
            box.Text = "414243";
            Assert.True(button.Enabled);
        }

        [Fact]
        public void IntOK_SpunValueIsTakenOnConfirm()
        {
            // The arguments are value, default, minimum, maximum and the unit that MeaningOfValue
            // appends.
            var ctrl = new IntOKSetCtrl("5", "1", "0", "10", "s");
            var changes = Changes(ctrl);
            var spin = Part<IntegerInput>(ctrl);
            spin.UpButton();
            // The spun value is not committed until confirm is clicked.
            Assert.Empty(changes);
            Part<ButtonX>(ctrl).PerformClick();
            Assert.Equal(new[] { "6" }, changes);
            Assert.Equal("6s", ctrl.MeaningOfValue(ctrl.Value));
            ctrl.Restore();
            Assert.Equal(5, spin.Value);
        }

        [Fact]
        public void Int_SpinChangesTheValueAtOnce_HeldToTheRange()
        {
            var ctrl = new IntSetCtrl("99", "1", "0", "100", "ms");
            var changes = Changes(ctrl);
            var spin = Part<IntegerInput>(ctrl);
            spin.UpButton();
            spin.UpButton();
            // Starting at 99 with maximum 100, the second UpButton cannot go higher, so only one
            // change is raised.
            Assert.Equal(new[] { "100" }, changes);
            Assert.Equal("100ms", ctrl.MeaningOfValue(ctrl.Value));
            Assert.Equal("100", ctrl.ActualValue(ctrl.Value));
            ctrl.RestoreDefault();
            Assert.Equal(1, spin.Value);
            // A value set in code above the maximum is held at 100.
            ctrl.Value = "500";
            Assert.Equal(100, spin.Value);
        }

        [Fact]
        public void Int_TypedNumberIsTakenWhenTheFocusMoves()
        {
            using (var form = new Form())
            {
                var ctrl = new IntSetCtrl("0", "0", "0", "16", "");
                // A second focusable control on a shown form is needed so that focus can actually
                // leave the number box.
                var other = new TextBox { Top = 60 };
                form.Controls.AddRange(new Control[] { ctrl, other });
                var changes = Changes(ctrl);
                form.Show();
                var box = Part<TextBox>(Part<IntegerInput>(ctrl));
                foreach (string typed in new[] { "9", "5" })
                {
                    box.Focus();
                    box.Text = typed; // what a key press does to the box
                    other.Focus();
                    // DoEvents processes the focus-change messages that make the control commit
                    // the typed text.
                    Application.DoEvents();
                }
                Assert.Equal(new[] { "9", "5" }, changes);
                Assert.Equal(5, Part<IntegerInput>(ctrl).Value);
            }
        }

        [Fact]
        public void Range_SpinChangesTheValue_AndReportsItsLimits()
        {
            // The limits are passed as strings and reported back unchanged.
            var ctrl = new RangeValueSetCtrl("7", "7", "-5", "50");
            var changes = Changes(ctrl);
            Part<IntegerInput>(ctrl).DownButton();
            Assert.Equal(new[] { "6" }, changes);
            Assert.Equal("-5", ctrl.MinValue);
            Assert.Equal("50", ctrl.MaxValue);
            ctrl.Restore();
            Assert.Equal(7, Part<IntegerInput>(ctrl).Value);
        }

        [Fact]
        public void Ip_TypedAddressIsTakenOnConfirm_AndActualValueIsFourBytes()
        {
            var ctrl = new IpSetCtrl("192.168.1.2", "0.0.0.0");
            var changes = Changes(ctrl);
            var ip = Part<IpAddressInput>(ctrl);
            Assert.Equal("192.168.1.2", ip.Value);
            ip.Text = "10.0.0.7";
            Part<ButtonX>(ctrl).PerformClick();
            Assert.Equal(new[] { "10.0.0.7" }, changes);
            // Each octet becomes one char: 10, 0, 0, 7 give "\n\0\0\a".
            Assert.Equal("\n\0\0\a", ctrl.ActualValue(ctrl.Value));
            // A value that is not a full address gives the single char "ÿ".
            Assert.Equal("ÿ", ctrl.ActualValue("1.2"));
            ctrl.Restore();
            Assert.Equal("192.168.1.2", ip.Value);
        }

        [Fact]
        public void Ip_AddressEndingIn255OrFailingTheRegexOrNoAddressIsRefused()
        {
            var ctrl = new IpSetCtrl("192.168.1.2", "0.0.0.0");
            var changes = Changes(ctrl);
            var ip = Part<IpAddressInput>(ctrl);
            var button = Part<ButtonX>(ctrl);
            ip.Text = "192.168.1.255";
            button.PerformClick();
            ip.Text = "192.168";
            button.PerformClick();
            // After RegexString is set, an address that fails it is refused, while one that
            // matches it is taken even though it ends in 255.
            ctrl.RegexString = @"^10\.";
            ip.Text = "192.168.1.3";
            button.PerformClick();
            Assert.Empty(changes);
            ip.Text = "10.1.1.255";
            button.PerformClick();
            Assert.Equal(new[] { "10.1.1.255" }, changes);
        }
        [Fact]
        public void MainForm_ConnectShowsOneControlPerConfigRow_AndAChangeReachesTheDevice()
        {
            // Started without legacy, so the Device speaks the format that Dorrovan.SDK2 uses.
            Device.Start();
            using (var form = new MainForm())
            {
                form.Show();
                var panels = form.Controls.OfType<FlowLayoutPanel>().ToList();
                // MainForm's toolbar is the panel docked at the top; the rows sit in the panel
                // docked at the left, keyed by their Text.
                var toolbar = panels.Single(p => p.Dock == DockStyle.Top);
                toolbar.Controls.OfType<TextBox>().Single().Text = "127.0.0.1:" + Device.Port;
                toolbar.Controls.OfType<Button>().Single(b => b.Text == "Connect").PerformClick();
                var rows = panels.Single(p => p.Dock == DockStyle.Left).Controls.OfType<ItemSetCtrl>().ToDictionary(c => c.Text);
                Assert.IsType<BoolValueSetCtrl>(rows["解码窗口"]);
                Assert.IsType<CmbSetCtrl>(rows["校验位"]);
                Assert.IsType<IntSetCtrl>(rows["曝光时间"]);
                Assert.IsType<BlockValueSetCtrl>(rows["设备名称"]);
                var exposure = rows["曝光时间"];
                string before = exposure.Value;
                // This control changes its value as soon as it is spun, so the new exposure is
                // sent to the device without a confirm.
                Part<IntegerInput>(exposure).UpButton();
                using (var socket = Device.Connect())
                {
                    var info = new InfoSystem(socket);
                    Assert.True(info.DeviceConnect(), info.m_Message);
                    // A second, separate connection reads CAMEXP to prove the form's change
                    // reached the device.
                    Assert.Equal((int.Parse(before) + 1).ToString(), info.SendCommand("CAMEXP", CommandTypes.Read).Value);
                    // Restore must write the old exposure back to the device too, which the next
                    // read checks.
                    exposure.Restore();
                    Assert.Equal(before, info.SendCommand("CAMEXP", CommandTypes.Read).Value);
                    info.DeviceDisConnect();
                }
            }
        }
    }
}
