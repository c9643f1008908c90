using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using LanlaRa;
using NLog;

namespace Main
{
    /// <summary>
    /// Auto test…: runs a test-table file (XmlSerializer of TestTable) against the device; the
    /// run's log goes to NLog's "AutoTest" logger (NLog.config), its results to the log box.
    /// Clicking again while a run is going stops it.
    /// </summary>
    public partial class MainForm
    {
        private AutoTestSystem autoTest;

        partial void InitAutoTest()
        {
            AddButton("Auto test…", (s, e) => AutoTest());
        }

        private void AutoTest()
        {
            if (autoTest != null && autoTest.IsTesting)
            {
                autoTest.AutoTestStop();
                Log("Auto test: stopping after the current item");
                return;
            }
            using (var dialog = new OpenFileDialog { Filter = "Test table (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    TestTable table;
                    using (var stream = File.OpenRead(dialog.FileName))
                        table = (TestTable)new XmlSerializer(typeof(TestTable)).Deserialize(stream);
                    autoTest = new AutoTestSystem(table, LogManager.GetLogger("AutoTest"));
                    autoTest.TestResultChanged += (sender, e) => Log(e.Type == TestResultType.Update
                        ? $"Auto test: item {e.Index} result {e.Result} {e.Message}" : "Auto test: " + e.Type);
                    autoTest.AutoTestStart();
                    Log($"Auto test: {table.TestName}, {table.items.Count} items");
                }
                catch (Exception ex)
                {
                    Log("Auto test: " + (ex.InnerException ?? ex).Message);
                }
            }
        }
    }
}
