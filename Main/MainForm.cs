using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace Main
{
    /// <summary>
    /// The program's main form: joins the device SDK, the setting controls, the OCR-rule dialog
    /// and the test runner. Each part adds its buttons in its own partial file.
    /// </summary>
    public partial class MainForm : Form
    {
        private readonly TextBox address = new TextBox { Width = 160 };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
        private readonly FlowLayoutPanel settingsPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Left, Width = 360, AutoScroll = true,
            FlowDirection = FlowDirection.TopDown, WrapContents = false
        };
        private Dorrovan.SDK2.InfoSystem info;
        private readonly ListBox log = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };

        public MainForm()
        {
            Text = "Dorrovan";
            ClientSize = new Size(1000, 640);
            address.Text = ConfigurationManager.AppSettings["DeviceAddress"];
            buttons.Controls.Add(address);
            InitDevice();
            InitOcr();
            InitAutoTest();
            Controls.Add(log);
            Controls.Add(settingsPanel);
            Controls.Add(buttons);
        }

        partial void InitDevice();
        /// <summary>Fills the settings panel from the connected device's configuration table.</summary>
        partial void FillSettings();
        partial void InitOcr();
        partial void InitAutoTest();

        private Button AddButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            buttons.Controls.Add(button);
            return button;
        }

        /// <summary>Adds a line to the log list box; callable from any thread.</summary>
        public void Log(string line)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(Log), line);
                return;
            }
            log.Items.Add(line);
            log.TopIndex = log.Items.Count - 1;
        }
    }
}
