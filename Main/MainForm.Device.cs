using System;
using System.Configuration;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using Dorrovan.SDK2;

namespace Main
{
    public partial class MainForm
    {
        /// <summary>The open socket or serial port behind <see cref="info"/>.</summary>
        private IDisposable link;

        /// <summary>Search: the SDK2 device search (sent to BroadcastAddress); Connect: the address box.</summary>
        partial void InitDevice()
        {
            AddButton("Search", (s, e) => Search());
            AddButton("Connect", (s, e) => Connect());
        }

        private void Search()
        {
            var discover = new DeviceDiscover(null);
            var found = discover.Seach();
            Log($"Search on {ConfigurationManager.AppSettings["BroadcastAddress"]}: {found.Length} device(s)");
            for (int i = 0; i < found.Length; i++)
                Log($"  {discover.DeviceMessages[i]} at {found[i]}");
        }

        /// <summary>host:port opens a TCP socket, anything else a serial port at 115200.</summary>
        private void Connect()
        {
            info?.DeviceDisConnect();
            info = null;
            link?.Dispose();
            link = null;
            settingsPanel.Controls.Clear();
            string text = address.Text.Trim();
            int colon = text.LastIndexOf(':');
            InfoSystem device = null;
            try
            {
                if (colon > 0)
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    link = socket;
                    socket.Connect(Dns.GetHostAddresses(text.Substring(0, colon))[0], int.Parse(text.Substring(colon + 1)));
                    device = new InfoSystem(socket);
                }
                else
                {
                    var port = new SerialPort(text, 115200);
                    link = port;
                    port.Open();
                    device = new InfoSystem(port);
                }
                bool connected = device.DeviceConnect();
                Log($"Connect {text}: {(connected ? "connected" : "failed")} {device.m_Message.Trim()}");
                if (!connected)
                    device = null;
            }
            catch (Exception ex)
            {
                Log($"Connect {text}: {ex.Message}");
                device = null;
            }
            if (device == null)
            {
                link?.Dispose();
                link = null;
                return;
            }
            var v = device.EquipmentVersionInfos;
            Log($"  type {v.EquipmentType}, firmware {v.FirmwareVersion}, SN {v.EquipmentSerialNumber}, decoder {v.DecodingVersion}, engine {v.EngineType}, MAC {v.DeviceMacAddress}");
            info = device;
            FillSettings();
        }
    }
}
