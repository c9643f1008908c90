/*
 * Checks the Dorrovan.SDK frame builder, its reply parser and tag matcher directly, then drives
 * InfoSystem against scripted peers and against the Device server. The scripted peers (Peer over a
 * loopback socket, PtyPeer over a pseudo-terminal) share Serve, which collects one request frame
 * up to byte 3 and answers it with the parts a lambda returns, so a test can split a reply or cut
 * it short. The device tests open a link with Lan or Serial, which require DeviceConnect to
 * succeed before any other call. Tests that change device settings write the old value back before
 * disconnecting, because later tests reuse the same Device.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dorrovan.SDK;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Dorrovan.SDK: its legacy frames and replies, and each job against the device
    /// stand-in.
    /// </summary>
    public class SdkTests
    {
        /// <summary>
        /// Maps each char to its low byte, so escapes such as \x7f or \xC0 become exactly that one
        /// byte, with no text encoding in between.
        /// </summary>
        private static byte[] Bytes(string s) => s.Select(c => (byte)c).ToArray();

        [Fact]
        public void CreateCmd_builds_the_legacy_frames_without_a_length_byte()
        {
            // Each expected frame is byte 2, the type letter, a carriage return, the tag, then a
            // body and byte 3. For Menu the body is seven 0x7F bytes followed by the value. Read
            // drops the value. Download's value "OCR&END12345" has 12 characters (0x000C) and does
            // not appear in the frame. T and WCommand append the value as it is, so the raw bytes
            // above 0x7F pass through unchanged.
            Assert.Equal(Bytes("\x02M\rDECWDE\x7f\x7f\x7f\x7f\x7f\x7f\x7f" + "1\x03"), Protocols.CreateCmd(2, "DECWDE", "1", CommendTypes.Menu));
            Assert.Equal(Bytes("\x02R\rINFTYP\x03"), Protocols.CreateCmd(2, "INFTYP", "ignored", CommendTypes.Read));
            Assert.Equal(Bytes("\u0002D\rOTS000C\x03"), Protocols.CreateCmd(2, "OTS", "OCR&END12345", CommendTypes.Download));
            Assert.Equal(Bytes("\x02T\rFIL" + "ABC0512345\x03"), Protocols.CreateCmd(2, "FIL", "ABC0512345", CommendTypes.T));
            Assert.Equal(Bytes("\x02W\rWRT\xC0\xA8\x01\x0A\x03"), Protocols.CreateCmd(2, "WRT", "\xC0\xA8\x01\x0A", CommendTypes.WCommand));
        }

        [Fact]
        public void CommendResponse_parses_each_reply_form_and_the_failure_codes()
        {
            // Each reply below is passed with its own length: the first is 1+6+3+5+1 = 16 bytes. A
            // reply that starts with 0x06 yields Result 1 and the text after the tag and padding.
            // A shorter INFTYP reply with no padding yields 0, and so does a Get reply starting
            // with 0x15. T yields 1 whatever the first byte is. Menu reports the first byte as
            // hex, e.g. "15". Length -1 means nothing arrived, and the int constructor gives the
            // send-failure text with its trailing space.
            var ts = TimeSpan.Zero;
            var read = new CommendResponse("INFTYP", "Read", 16, "\x06INFTYP\x7f\x7f\x7f" + "FV300\r", ts);
            Assert.Equal((1, "FV300"), (read.Result, read.Value));
            Assert.Equal(0, new CommendResponse("INFTYP", "Read", 10, "\x06INFTYPFV\r", ts).Result);
            var get = new CommendResponse("SNH", "Get", 5, "\x06SN1\r", ts);
            Assert.Equal((1, "SN1"), (get.Result, get.Value));
            Assert.Equal(0, new CommendResponse("SNH", "Get", 3, "\x15x\r", ts).Result);
            Assert.Equal((1, "text"), (new CommendResponse("FIL", "T", 6, "\x15text\r", ts).Result, new CommendResponse("FIL", "T", 6, "\x06text\r", ts).Value));
            Assert.Equal("15", new CommendResponse("DECWDE", "Menu", 2, "\x15\r", ts).Value);
            var none = new CommendResponse("SFL", "Get", -1, "", ts);
            Assert.Equal((-1, "No return data received"), (none.Result, none.Value));
            var unsent = new CommendResponse(-2, ts);
            Assert.Equal((-2, "Data send failure "), (unsent.Result, unsent.Value));
        }

        [Fact]
        public void IsBytesInIndex_matches_only_a_whole_tag_at_the_index()
        {
            // In "STARAW" index 3 starts "RAW", index 2 starts "ARA", and index 4 leaves only two
            // bytes, so only the first call matches.
            var bytes = Bytes("STARAW");
            Assert.True(CommonUtils.IsBytesInIndex(bytes, 3, Bytes("RAW")));
            Assert.False(CommonUtils.IsBytesInIndex(bytes, 2, Bytes("RAW")));
            Assert.False(CommonUtils.IsBytesInIndex(bytes, 4, Bytes("RAW")));
        }

        /// <summary>
        /// Answers each request frame (up to its ETX) with the parts answer gives, 100 ms apart, until
        /// the link closes.
        /// </summary>
        private static void Serve(Func<byte[], int> read, Action<byte[]> write, Func<string, string[]> answer)
        {
            // The frame includes its leading byte, type letter and carriage return, so answer
            // lambdas test frame[1] for the type and Substring(3, 6) for a six-character tag.
            var frame = "";
            var one = new byte[1];
            try
            {
                // read returns 0 once the other side closes, which ends the loop; a socket reset
                // raises SocketException instead, which is swallowed so the background thread ends
                // quietly.
                while (read(one) == 1)
                {
                    frame += (char)one[0];
                    if (one[0] != 3)
                        continue;
                    foreach (var part in answer(frame))
                    {
                        write(Bytes(part));
                        // The pause makes each part arrive as a separate read on the client, so a
                        // reply split across parts really reaches the SDK in pieces.
                        Thread.Sleep(100);
                    }
                    frame = "";
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>A socket to a peer on loopback that answers as Serve does.</summary>
        private static Socket Peer(Func<string, string[]> answer)
        {
            // Port 0 lets the system pick a free port; LocalEndpoint then holds the real one for
            // Connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (var server = listener.AcceptSocket())
                {
                    // The listener stops right after the single accept, so each Peer serves
                    // exactly one connection.
                    listener.Stop();
                    Serve(server.Receive, b => server.Send(b), answer);
                }
            }) { IsBackground = true }.Start();
            // The client connects after the thread has started, but the listener is already
            // listening, so the connection waits in its backlog if AcceptSocket has not run yet.
            var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            return client;
        }

        /// <summary>A serial port on a new pty whose other end answers as Serve does.</summary>
        private static SerialPort PtyPeer(Func<string, string[]> answer)
        {
            // OpenPty returns the master descriptor and, through name, the path of the other end,
            // which the SerialPort opens; the thread serves the master and closes it when Serve
            // ends.
            int master = Device.OpenPty(out var name);
            var port = new SerialPort(name, 115200);
            port.Open();
            new Thread(() =>
            {
                Serve(b => Device.Read(master, b), b => Device.Write(master, b), answer);
                Device.Close(master);
            }) { IsBackground = true }.Start();
            return port;
        }

        [Fact]
        public void DeviceConnect_fails_on_a_config_reply_it_cannot_read()
        {
            // A short error reply, and a table whose row is shorter than its header.
            foreach (var config in new[] { "ERR", "Tag,FullTag,FullTagCh,Value,ValueRange,CmdType,ValueRefKey,Set_Get,Group,Unit,DefaultValue\r\nINF,INFTYP" })
            {
                // Only the SFL request gets an answer; every other frame gets none, so any later
                // request would wait for its timeout.
                var info = new InfoSystem(Peer(frame => frame.EndsWith("SFL\x03") ? new[] { "\x06" + config + "\r" } : new string[0]));
                Assert.False(info.DeviceConnect());
                Assert.Equal(ConnectionState.Disconnected, info.State);
            }
        }

        [Fact]
        public void A_window_change_keeps_the_image_size_when_the_device_refuses_a_window_read()
        {
            // The combined tags with DECWVL refused, and the single tags with DECWDB refused.
            foreach (var refused in new[] { new[] { "DECWVL" }, new[] { "DECWHL", "DECWDB" } })
            {
                // Menu frames are acknowledged with 0x06. Frames naming a refused tag get 0x15.
                // Every other read echoes its tag with a value: DECWDE gets the padded "1" and the
                // rest get "00000639". The first loop refuses DECWVL, and the second refuses
                // DECWHL and DECWDB.
                var info = new InfoSystem(Peer(frame => frame[1] == 'M' ? new[] { "\x06\r" }
                    : refused.Any(frame.Contains) ? new[] { "\x15\r" }
                    : new[] { "\x06" + frame.Substring(3, 6) + (frame.Contains("DECWDE") ? "\x7f\x7f\x7f\x7f\x7f\x7f\x7f" + "1" : "00000639") + "\r" }))
                { State = ConnectionState.Connected, DeviceN = DeviceNames.FV300, ImageSize = new Size(640, 480) };
                // The Menu write itself succeeds ("06" is the first reply byte in hex), and the
                // refused read afterwards must leave ImageSize at the value set here.
                Assert.Equal("06", info.SendCommand("DECWDE", "1", CommendTypes.Menu).Value);
                Assert.Equal(new Size(640, 480), info.ImageSize);
            }
        }

        /// <summary>GetLastFalImages of an FV30 that answers the FAL request with these parts, over a pty or a socket.</summary>
        private static ImageResponse FailImages(bool serial, string[] parts)
        {
            // Only the FAL request is answered, with the given parts in order; the link is closed
            // after the call so the serving thread ends.
            Func<string, string[]> answer = frame => frame.EndsWith("FAL\x03") ? parts : new string[0];
            var port = serial ? PtyPeer(answer) : null;
            var socket = serial ? null : Peer(answer);
            var info = serial ? new InfoSystem(port) : new InfoSystem(socket);
            info.State = ConnectionState.Connected;
            info.DeviceN = DeviceNames.FV30;
            var images = info.GetLastFalImages();
            port?.Close();
            socket?.Close();
            return images;
        }

        [Fact]
        public void GetLastFalImages_takes_a_count_in_parts_and_fails_when_the_camera_stops_partway()
        {
            // Eight header characters, eight 'p' characters, then 512 'i' characters: 528 in all.
            string image = "00040002" + new string('p', 8) + new string('i', 512);
            var replies = new[]
            {
                new[] { "\x06N", "O01" + image + "\r" },        // "NO" and the count in two parts
                new[] { "\x06NO01", "0004" },                    // half an image header, then nothing
                new[] { "\x06NO01" + image.Substring(0, 116) }, // 100 of the 512 info bytes, then nothing
            };
            // Six runs in order: each reply over the pty, then over the socket. LongRunning gives
            // each blocking run its own thread so one stuck run does not delay the others.
            var runs = replies.SelectMany(parts => new[] { true, false }.Select(serial =>
                Task.Factory.StartNew(() => FailImages(serial, parts), TaskCreationOptions.LongRunning))).ToArray();
            // The 20 s wait is shared by all runs; a run still going after it shows as "hangs" in
            // the string below, so a hang fails the test instead of blocking it.
            Task.WaitAll(runs, 20000);
            // Only the two runs of the complete reply succeed; the cut-off replies must end with
            // -1 instead of waiting forever. The third reply is Substring(0, 116), that is 8 + 8 +
            // 100 characters.
            Assert.Equal("1 1 -1 -1 -1 -1", string.Join(" ", runs.Select(r => r.IsCompleted ? r.Result.Result.ToString() : "hangs")));
            Assert.Equal((4, 4), (runs[0].Result.FailImageList[0].Width, runs[1].Result.FailImageList[0].Width));
        }

        /// <summary>A connected InfoSystem on a new TCP link to the stand-in.</summary>
        private static InfoSystem Lan()
        {
            // legacy: true makes the Device answer in the frame format CreateCmd builds; a failed
            // connect shows m_Message as the assertion text.
            var info = new InfoSystem(Device.Connect(legacy: true));
            Assert.True(info.DeviceConnect(), info.m_Message);
            return info;
        }

        /// <summary>A connected InfoSystem on the stand-in's pty at 115200.</summary>
        private static InfoSystem Serial(out SerialPort port)
        {
            // Start is called before Device.Pty is read, so the pty exists when the port opens.
            Device.Start(legacy: true);
            port = new SerialPort(Device.Pty, 115200);
            port.Open();
            var info = new InfoSystem(port);
            Assert.True(info.DeviceConnect(), info.m_Message);
            return info;
        }

        private static string TempFile(string name, int size)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            // Byte i is i*7 truncated to 8 bits (e.g. i = 37 gives 259, stored as 3), so a lost or
            // reordered block changes the saved file. An existing file of the same name is
            // overwritten.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        /// <summary>A file the stand-in saved, once it is there (it saves after the last block).</summary>
        private static byte[] Saved(string name)
        {
            var path = Path.Combine(Device.Folder, name);
            // Polls at most 60 × 50 ms = 3 s; if the file is still missing, ReadAllBytes throws
            // and the test fails.
            for (int i = 0; i < 60 && !File.Exists(path); i++)
                Thread.Sleep(50);
            return File.ReadAllBytes(path);
        }

        [Fact]
        public void DeviceConnect_over_a_socket_reads_the_config_and_listens_for_udp_pushes()
        {
            var info = new InfoSystem(Device.Connect(legacy: true));
            var udp = new List<string>();
            // The handler is attached before DeviceConnect, so the message announcing the UDP
            // listener is captured.
            info.UdpMessageArrived += (s, e) => udp.Add(Encoding.UTF8.GetString(e.Message));
            Assert.True(info.DeviceConnect(), info.m_Message);
            Assert.Equal(ConnectionState.Connected, info.State);
            Assert.Equal(DeviceNames.FV300, info.DeviceN);
            Assert.Equal(new Size(640, 480), info.ImageSize);
            Assert.Equal(("FW20261201", "FV300A2612001"), (info.EquipmentVersionInfos.FirmwareVersion, info.EquipmentVersionInfos.EquipmentSerialNumber));
            Assert.Equal(new[] { "Default", "Line2" }, info.ConfigParameters.SetNames.Values);
            Assert.Contains(udp, m => m.StartsWith("udp listen on:"));
            info.DeviceDisConnect();
        }

        [Fact]
        public void DeviceConnect_over_a_TcpClient_and_a_serial_port()
        {
            Device.Start(legacy: true);
            // Device.Port is read only after Start, and the TcpClient constructor connects at
            // once.
            var client = new TcpClient("127.0.0.1", Device.Port);
            var info = new InfoSystem(client);
            Assert.True(info.DeviceConnect(), info.m_Message);
            Assert.Equal(("Reader-1", "FV300A2612001"), (info.ShowName, info.EquipmentVersionInfos.EquipmentSerialNumber));
            info.DeviceDisConnect();
            client.Close();
            var serial = Serial(out var port);
            Assert.Equal(115200, serial.ConnectParameters.BaudRate);
            Assert.Equal(("FV300", 8, "FV300A2612001"), (serial.Name, serial.ConnectParameters.DataBits, serial.EquipmentVersionInfos.EquipmentSerialNumber));
            port.Close();
        }

        [Fact]
        public void DeviceDisConnect_stops_sending()
        {
            var info = Lan();
            info.DeviceDisConnect();
            Assert.Equal(ConnectionState.Disconnected, info.State);
            // After DeviceDisConnect, commands, image reads and uploads all return -2 (send
            // failure) rather than throwing.
            var response = info.SendCommand("INFTYP", CommendTypes.Read);
            Assert.Equal(-2, response.Result);
            Assert.Equal(-2, info.GetLastImage().Result);
            Assert.Equal(-2, info.ImageDown("x", "LOGIMG"));
        }

        [Fact]
        public void UpdateConfig_reloads_the_table_after_a_menu_change()
        {
            var info = Lan();
            // Without the pause, UpdateConfig could keep the table read by DeviceConnect and miss
            // the new value.
            Thread.Sleep(200); // UpdateConfig reuses a table younger than 200 ms
            var gain = CommonUtils.GetTableResult(info.ConfigParameters.MTable, "CAMGAN", "Value");
            Assert.Equal("06", info.SendCommand("CAMGAN", "7", CommendTypes.Menu).Value);
            Assert.True(info.UpdateConfig());
            Assert.Equal("7", CommonUtils.GetTableResult(info.ConfigParameters.MTable, "CAMGAN", "Value"));
            // Writes the old gain back so later tests see the device as they expect.
            info.SendCommand("CAMGAN", gain, CommendTypes.Menu);
            info.DeviceDisConnect();
        }

        [Fact]
        public void DeviceConnect_keeps_seven_data_bits_under_even_parity()
        {
            var info = Lan();
            // Both settings are written on one connection and read back on a fresh one, because
            // DeviceConnect reads the serial parameters only while connecting.
            Assert.Equal("06", info.SendCommand("TRAPAR", "2", CommendTypes.Menu).Value);
            Assert.Equal("06", info.SendCommand("TRAD&S", "0", CommendTypes.Menu).Value);
            info.DeviceDisConnect();
            var other = Lan();
            var read = (other.ConnectParameters.DataBits, other.ConnectParameters.StopBits, other.ConnectParameters.Parity);
            // Both settings are restored before the assertion, so a failure cannot leave the
            // device with even parity for the other tests.
            other.SendCommand("TRAD&S", "2", CommendTypes.Menu);
            other.SendCommand("TRAPAR", "0", CommendTypes.Menu);
            other.DeviceDisConnect();
            Assert.Equal((7, StopBits.One, Parity.Even), read);
        }

        [Fact]
        public void ReadDeviceSn_returns_the_serial_number_over_lan_and_serial()
        {
            // ReadDeviceSn works without DeviceConnect, and it also sets DeviceN from the answer.
            var info = new InfoSystem(Device.Connect(legacy: true));
            Assert.Equal("FV300A2612001", info.ReadDeviceSn());
            Assert.Equal(DeviceNames.FV300, info.DeviceN);
            var port = new SerialPort(Device.Pty, 115200);
            port.Open();
            Assert.Equal("FV300A2612001", new InfoSystem(port).ReadDeviceSn());
            port.Close();
        }

        [Fact]
        public void SendCommand_in_each_form()
        {
            var info = Lan();
            var gain = CommonUtils.GetTableResult(info.ConfigParameters.MTable, "CAMGAN", "Value");
            var rule = CommonUtils.GetTableResult(info.ConfigParameters.MTable, "OTS", "Value");
            var read = info.SendCommand("INFSLV", CommendTypes.Read);
            Assert.Equal((1, "V2.0.1"), (read.Result, read.Value));
            // The fourth argument is the reply timeout in milliseconds.
            Assert.Equal("Reader-1", info.SendCommand("INFNAM", "", CommendTypes.Get, 1000).Value);
            // The dictionary form sends the tag with the given pairs and returns them as
            // "key=value".
            Assert.Equal("CAMGAN=9", info.SendCommand("CAMEXP", new Dictionary<string, string> { { "CAMGAN", "9" } }).Value);
            Assert.Equal("9", info.SendCommand("CAMGAN", CommendTypes.Read).Value);
            Assert.Equal("06", info.SendCommand("CAMGAN", gain, CommendTypes.Menu).Value);
            Assert.Equal("06", info.SendCommand("OTS", "OCR&TTC1&END", CommendTypes.Download).Value);
            Thread.Sleep(200); // UpdateConfig reuses a table younger than 200 ms
            Assert.True(info.UpdateConfig());
            Assert.Equal("OCR&TTC1&END", CommonUtils.GetTableResult(info.ConfigParameters.MTable, "OTS", "Value"));
            // Puts the old rule back, as read before the change.
            info.SendCommand("OTS", rule, CommendTypes.Download);
            Assert.Equal("06", info.SendCommand("WFILE1", new byte[] { 0xC0, 0xA8, 0x01, 0x0A }, CommendTypes.WCommand).Value);
            Assert.Equal(new byte[] { 0xC0, 0xA8, 0x01, 0x0A }, Saved("WFILE1"));
            var file = info.SendCommand("WFILE1", CommendTypes.T);
            Assert.Equal((1, "\u00C0\u00A8\u0001\n"), (file.Result, file.Value));
            // AFSOFF gets no reply within 300 ms here, so the result is -1 (nothing received).
            Assert.Equal(-1, info.SendCommand("AFSOFF", "", CommendTypes.Control, 300).Result);
            info.DeviceDisConnect();
        }

        [Fact]
        public void Sendbytes_Receive_and_DiscordInbuffer()
        {
            var info = Lan();
            // The Device echoes raw bytes, so Receive returns the six characters that were sent.
            Assert.Equal(1, info.Sendbytes("hello\r"));
            Assert.Equal(6, info.Receive(out var answer, 1000));
            Assert.Equal("hello\r", answer);
            info.Sendbytes(new byte[] { 0x41, 0x0D });
            // The pause lets the echo of the two bytes arrive, so DiscordInbuffer has something to
            // drop; the Receive after it must then time out with -1.
            Thread.Sleep(200);
            info.DiscordInbuffer();
            Assert.Equal(-1, info.Receive(out answer, 200));
            info.DeviceDisConnect();
        }

        [Fact]
        public void GetImage_returns_the_jpeg_picture()
        {
            var info = Lan();
            var image = info.GetImage();
            Assert.Equal(1, image.Result);
            using (var bitmap = new Bitmap(image.StreamImage))
                Assert.Equal(new Size(640, 480), bitmap.Size);
            info.DeviceDisConnect();
        }

        [Fact]
        public void GetLastImage_GetRawImage_GetLastSucImage_and_GetLastFalImages()
        {
            var info = Lan();
            // Each of the four image calls must return a picture that Bitmap can decode at the
            // device's 640×480.
            foreach (var image in new[] { info.GetRawImage(), info.GetLastImage(), info.GetLastSucImage(), info.GetLastImage(640, 480) })
            {
                Assert.Equal(1, image.Result);
                using (var bitmap = new Bitmap(image.StreamImage))
                    Assert.Equal(new Size(640, 480), bitmap.Size);
            }
            var failed = info.GetLastFalImages();
            // The Device keeps two failed images; the second one is checked at full width.
            Assert.Equal((1, 2), (failed.Result, failed.FailImageList.Count));
            Assert.Equal(640, failed.FailImageList[1].Width);
            info.DeviceDisConnect();
        }

        [Fact]
        public void GetLastImage_of_a_given_size_is_the_picture_GetLastImage_takes()
        {
            var info = Lan();
            // The sized call must return byte for byte the picture that the plain call returned.
            byte[] last = info.GetLastImage().StreamImage.ToArray();
            Assert.Equal(last, info.GetLastImage(640, 480).StreamImage.ToArray());
            info.DeviceDisConnect();
        }

        [Fact]
        public void CameraStart_streams_pictures_until_CameraStop()
        {
            var info = Lan();
            var types = new List<ResponseType>();
            var got = new ManualResetEventSlim();
            // The list is locked because events arrive on the SDK's receive thread, not on the
            // test thread.
            info.ResponseArrived += (s, e) => { lock (types) types.Add(e.Type); if (e.Type == ResponseType.Message) got.Set(); };
            Assert.True(info.CameraStart(info.ImageSize, 1000));
            Assert.True(got.Wait(5000));
            info.CameraStop();
            Assert.Contains(ResponseType.RAW, types);
            Assert.DoesNotContain(ResponseType.ErrorMessage, types);
            // A normal command still works after CameraStop, so the stream ended cleanly.
            Assert.Equal(1, info.SendCommand("INFTYP", CommendTypes.Read).Result);
            info.DeviceDisConnect();
        }

        [Fact]
        public void AutoFocus_and_AutoSetPara_start_and_stop()
        {
            var info = Lan();
            Assert.True(info.AutoFocusStart(1000, out var focus));
            Assert.StartsWith("INFFOC:", focus);
            info.AutoFocusStop();
            var exposure = CommonUtils.GetTableResult(info.ConfigParameters.MTable, "CAMEXP", "Value");
            Assert.True(info.AutoSetPara(1000));
            info.AutoSetParaStop();
            // AutoSetPara can change the exposure, so the value read before is written back.
            info.SendCommand("CAMEXP", exposure, CommendTypes.Menu);
            Assert.Equal(1, info.SendCommand("INFTYP", CommendTypes.Read).Result);
            info.DeviceDisConnect();
        }

        [Fact]
        public void SendTriggerON_pushes_the_decoded_picture_by_udp()
        {
            var info = new InfoSystem(Device.Connect(legacy: true));
            var messages = new List<ResponseArrivedEventArgs>();
            var got = new ManualResetEventSlim();
            // Only a Message with data counts as the decoded result; every push is kept to build
            // the failure text.
            info.UdpMessageArrived += (s, e) => { lock (messages) messages.Add(e); if (e.Type == ResponseType.Message && e.StreamData.Length > 0) got.Set(); };
            Assert.True(info.DeviceConnect(), info.m_Message);
            info.SendTriggerON();
            Assert.True(got.Wait(5000), string.Join("|", messages.Select(m => m.Type + ":" + Encoding.UTF8.GetString(m.Message))));
            info.SendTriggerOFF();
            Assert.Contains(messages, m => m.Type == ResponseType.RAW);
            // The decoded data starts with the device serial number and '#'.
            Assert.StartsWith("FV300A2612001#", Encoding.ASCII.GetString(messages.Last(m => m.Type == ResponseType.Message).StreamData.ToArray()));
            Assert.Equal(1, info.SendCommand("INFTYP", CommendTypes.Read).Result);
            info.DeviceDisConnect();
        }

        [Fact]
        public void FirmwareUpdate_over_lan_and_over_serial_reports_progress()
        {
            var info = Lan();
            var progress = new List<int>();
            info.ProcessIncreased += (s, e) => progress.Add(e.NValue);
            string message = "";
            var path = TempFile("fw-lan.bin", 3000);
            Assert.True(info.FirmwareUpdate(path, ref message), message);
            // The exact progress steps the LAN transfer of a 3000-byte file reports; over serial
            // only the final 90 is checked, and the saved file must equal the source.
            Assert.Equal(new[] { 0, 10, 21, 33, 45, 56, 68, 80, 90 }, progress);
            Assert.Equal(File.ReadAllBytes(path), Saved("fw-lan.bin"));
            info.DeviceDisConnect();

            var serial = Serial(out var port);
            progress.Clear();
            serial.ProcessIncreased += (s, e) => progress.Add(e.NValue);
            path = TempFile("fw-serial.bin", 3000);
            Assert.True(serial.FirmwareUpdate(path, ref message), message);
            Assert.Equal(90, progress.Last());
            Assert.Equal(File.ReadAllBytes(path), Saved("fw-serial.bin"));
            port.Close();
        }

        [Fact]
        public void ImageDown_uploads_the_file()
        {
            var info = Lan();
            var path = TempFile("logimg.bin", 2500);
            Assert.Equal(1, info.ImageDown(path, "LOGIMG"));
            Assert.Equal(File.ReadAllBytes(path), Saved("LOGIMG"));
            info.DeviceDisConnect();
        }

        [Fact]
        public void DeviceDiscover_finds_the_device_and_sets_its_address()
        {
            Device.Start(legacy: true);
            var discover = new DeviceDiscover(IPAddress.Loopback);
            // Search must find the Device's discovery answer at port 4096 on loopback.
            Assert.Contains(new IPEndPoint(IPAddress.Loopback, 4096), discover.Search(800, 200, false));
            // An empty first argument addresses the device by its current address; the pause gives
            // the Device time to apply the change before Lan reads it back.
            discover.SetTempIpByUdp("", "127.0.0.2", "255.255.0.0");
            Thread.Sleep(200);
            var info = Lan();
            Assert.Equal(("127.0.0.2", "255.255.0.0"), (info.ConnectParameters.IP, info.ConnectParameters.Mask));
            info.DeviceDisConnect();
            // Moves the device back to loopback with the wider mask, for the tests that follow.
            discover.SetTempIpByUdp("127.0.0.2", "127.0.0.1", "255.0.0.0");
        }
    }
}
