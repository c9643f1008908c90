/*
 * Tests the SDK's command framing, reply parsing and device jobs with xUnit. Helpers open one of
 * four links: a socket to Device, Device's serial pty, a scripted loopback peer, or a scripted pty
 * peer. Each link goes through Keep, so Dispose closes it when the test ends. xUnit builds a fresh
 * instance for every test. The frame tests compare exact bytes. The scripted-peer tests feed
 * replies that are silent, short, split or malformed. The job tests run whole exchanges through
 * Device and put back every setting they change, so later tests start from the same values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dorrovan.SDK2;
using Microsoft.Win32.SafeHandles;
using Xunit;
using ConnectionState = Dorrovan.SDK2.ConnectionState;

namespace Tests
{
    /// <summary>
    /// Dorrovan.SDK2: its frames and replies, and each job against the device
    /// stand-in (an FV300 with a 640×480 decode window, INFNAM Reader-1, SN FV300A2612001).
    /// </summary>
    public class Sdk2Tests : IDisposable
    {
        /// <summary>
        /// Serial number that Device reports; reads over every link type are compared against it.
        /// </summary>
        private const string Sn = "FV300A2612001";
        /// <summary>
        /// Every disposable passed to Keep. It is locked because Peer's background task adds the
        /// accepted server socket from another thread while the test thread adds its own links.
        /// </summary>
        private readonly List<IDisposable> links = new List<IDisposable>();

        /// <summary>
        /// Disposes every kept link once the test is done, closing sockets, ports and pty handles.
        /// This also releases any peer task still blocked reading its end.
        /// </summary>
        public void Dispose()
        {
            lock (links)
                links.ForEach(l => l.Dispose());
        }

        /// <summary>
        /// Maps each char to its low 8 bits, so "\xFF" becomes byte 0xFF and ASCII stays one byte
        /// per char. Every call here uses only characters up to \xFF, so nothing is truncated.
        /// </summary>
        private static byte[] Bytes(string s) => s.Select(c => (byte)c).ToArray();

        /// <summary>
        /// Returns its argument unchanged, so a constructor call can be wrapped inline and still be
        /// disposed at the end of the test.
        /// </summary>
        private T Keep<T>(T link) where T : IDisposable
        {
            lock (links)
                links.Add(link);
            return link;
        }

        /// <summary>
        /// Fails the test with the SDK's own m_Message text when the handshake does not succeed.
        /// </summary>
        private InfoSystem Connected(InfoSystem info)
        {
            Assert.True(info.DeviceConnect(), info.m_Message);
            return info;
        }

        /// <summary>
        /// A fully handshaken InfoSystem over a new TCP socket to Device.
        /// </summary>
        private InfoSystem Lan() => Connected(new InfoSystem(Keep(Device.Connect())));

        private SerialPort Serial()
        {
            // Device is started before its pty is opened, at 115200 baud.
            Device.Start();
            var port = Keep(new SerialPort(Device.Pty, 115200));
            port.Open();
            return port;
        }

        /// <summary>
        /// A socket to a peer on loopback that answers each request with the next reply (null: no
        /// answer to that one) and none after the last.
        /// </summary>
        private Socket Peer(params byte[][] replies)
        {
            // Port 0 lets the OS choose a free port; LocalEndpoint then supplies it to the client
            // below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                // Accepts exactly one connection and then stops listening, so each peer serves a
                // single client.
                var server = Keep(listener.AcceptSocket());
                listener.Stop();
                // A bare Peer(null) binds null to the whole params array rather than to one
                // element. It is treated as no replies at all, so the peer reads nothing and never
                // answers.
                foreach (var reply in replies ?? new byte[0][])
                {
                    // Each reply waits for one request read of up to 4096 bytes. A null entry
                    // consumes a request without answering it. After the last entry the socket
                    // stays open until Dispose, so later requests time out instead of seeing a
                    // closed connection.
                    server.Receive(new byte[4096]);
                    if (reply != null)
                        server.Send(reply);
                }
            });
            var client = Keep(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
            // The connect succeeds through the listener's backlog even if AcceptSocket has not run
            // yet.
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            return client;
        }

        /// <summary>
        /// A serial port on a pty of its own, whose other end answers the first request with the
        /// parts, 300 ms apart (a reply that arrives in pieces, or stops), and then stays silent.
        /// </summary>
        private SerialPort SerialPeer(params byte[][] parts)
        {
            // OpenPty returns the master descriptor and writes the slave's device name into name;
            // the SerialPort opens the slave side.
            int master = Device.OpenPty(out var name);
            var port = Keep(new SerialPort(name, 115200));
            // The master descriptor is wrapped in an owning SafeFileHandle only so that Dispose
            // closes it.
            Keep(new SafeFileHandle((IntPtr)master, true));
            port.Open();
            Task.Run(() =>
            {
                // Waits for the first request only; later requests are never answered.
                Device.Read(master, new byte[4096]);
                for (int i = 0; i < parts.Length; i++)
                {
                    // The first part goes out at once and each later part 300 ms after the
                    // previous one. This splits the reply across several reads on the SDK side.
                    Thread.Sleep(i > 0 ? 300 : 0);
                    Device.Write(master, parts[i]);
                }
            });
            return port;
        }

        private static Size BmpSize(MemoryStream stream)
        {
            // The stream is rewound because an image stream may be left at its end after being
            // filled. Bitmap decodes it from its current position.
            stream.Position = 0;
            using (var bmp = new Bitmap(stream))
                return bmp.Size;
        }

        // ---- frames and replies ----

        [Fact]
        public void CreateCmd_frames_each_type_with_its_length()
        {
            // Frames are STX, the type letter, CR, a length byte, tag plus value, then ETX. The
            // length counts the payload plus ETX: "DECWDE1" is 7 bytes, giving 0x08, and
            // "CAMEXPEXP03500" is 14 bytes, giving 0x0F. Read drops its value, so "INFTYP" gives
            // 7. Get carries no length byte at all.
            Assert.Equal(Bytes("\x02M\r\x08" + "DECWDE1\x03"), Protocols.CreateCmd(0, "DECWDE", "1", CommandTypes.Menu));
            Assert.Equal(Bytes("\x02T\r\x0F" + "CAMEXPEXP03500\x03"), Protocols.CreateCmd(0, "CAMEXP", "EXP03500", CommandTypes.T));
            Assert.Equal(Bytes("\x02R\r\x07" + "INFTYP\x03"), Protocols.CreateCmd(0, "INFTYP", "dropped", CommandTypes.Read));
            Assert.Equal(Bytes("\x02G\rSNH\x03"), Protocols.CreateCmd(0, "SNH", "", CommandTypes.Get));
            var longer = Protocols.CreateCmd(0, "OTS", new string('x', 200), CommandTypes.Control);
            // A payload over 127 bytes switches to 0x82 followed by a high and low length byte.
            // Here 3 + 200 + 1 = 204, so the bytes are 0x82, 0x00, 204.
            Assert.Equal(new byte[] { 2, (byte)'C', 13, 0x82, 0, 204 }, longer.Take(6));
            // GetCmdHexLength rejects both 1 and 1023 as out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => Protocols.GetCmdHexLength(1));
            Assert.Throws<ArgumentOutOfRangeException>(() => Protocols.GetCmdHexLength(1023));
        }

        [Fact]
        public void CommandResponse_parses_framed_plain_and_failed_replies()
        {
            var ts = TimeSpan.Zero;
            // Framed reply layout: ACK, a length byte, state, type letter, the six-char tag, the
            // value, then CR. The length 0x0E = 14 covers "0RINFTYP", the five value chars and CR;
            // 16 is the received count, 2 + 14. Value is what follows the tag, and State is the
            // leading '0'.
            var read = new CommandResponse(16, "\x06\x0E" + "0RINFTYPFV300\r", ts);
            Assert.Equal((1, "FV300", "0", true), (read.Result, read.Value, read.State, read.IsSuccess));
            Assert.Equal("06", new CommandResponse(13, "\x06\x0B" + "0MDECWDE06\r", ts).Value);
            // A NAK (0x15) still parses, so Result is 1, but IsSuccess is false.
            var nak = new CommandResponse(8, "\x15\x06" + "0CXYZ\r", ts);
            Assert.Equal((1, "XYZ", false), (nak.Result, nak.Value, nak.IsSuccess));
            // Length byte 9 announces 2 + 9 = 11 bytes, but only 6 were received, so Result is 0
            // with "length Error".
            Assert.Equal((0, "length Error"), (new CommandResponse(6, "\x06\x09" + "0GAB\r", ts).Result, new CommandResponse(6, "\x06\x09" + "0GAB\r", ts).Value));
            // The overload that takes a type letter parses replies without a length byte: ACK, the
            // value, then CR, with State left empty.
            var plain = new CommandResponse("G", 5, "\x06" + "CSV\r", ts);
            Assert.Equal((1, "CSV", ""), (plain.Result, plain.Value, plain.State));
            // A count of -1 means nothing arrived, whichever constructor is used; the two-argument
            // form with -2 reports a send failure.
            Assert.Equal((-1, "No return data received"), (new CommandResponse(-1, "", ts).Result, new CommandResponse(-1, "", ts).Value));
            Assert.Equal((-1, "No return data received"), (new CommandResponse("G", -1, "", ts).Result, new CommandResponse("G", -1, "", ts).Value));
            Assert.Equal((-2, "Data send failure "), (new CommandResponse(-2, ts).Result, new CommandResponse(-2, ts).Value));
        }

        [Fact]
        public void StringToDataTable_needs_eleven_columns_and_full_rows()
        {
            // The eleven column names that StringToDataTable requires in its header.
            string head = "FullTag,FullTagCh,Value,ValueRange,CmdType,ValueRefKey,Set_Get,Group,Unit,DefaultValue,Remark\r\n";
            // A header with only two columns gives a table with no columns instead of an error.
            Assert.Equal(0, CommonUtils.StringToDataTable(new MemoryStream(Bytes("FullTag,Value\r\nINFTYP,FV300"))).Columns.Count);
            // This row has exactly eleven fields. The padded value " FV300 " is read back trimmed.
            var table = CommonUtils.StringToDataTable(new MemoryStream(Bytes(head + "INFTYP,t, FV300 ,,R,,1,INF,,,")));
            Assert.Equal("FV300", CommonUtils.GetTableResult(table, "INFTYP", "Value"));
            // A data row shorter than the header throws ArgumentException.
            Assert.Throws<ArgumentException>(() => CommonUtils.StringToDataTable(new MemoryStream(Bytes(head + "INFTYP,t"))));
        }

        [Fact]
        public void Commands_give_minus_two_unconnected_and_minus_one_when_nothing_answers()
        {
            // A new InfoSystem is not Connected, so both calls return -2 without sending anything.
            var info = new InfoSystem(Peer(null));
            Assert.Equal(-2, info.SendCommand("INFTYP", CommandTypes.Read).Result);
            Assert.Equal(-2, info.GetLastImage().Result);
            // Setting State by hand skips the handshake, so the command is really sent. Because
            // Peer(null) never answers, it ends with -1.
            info.State = ConnectionState.Connected;
            var none = info.SendCommand("INFTYP", CommandTypes.Read);
            Assert.Equal((-1, "No return data received"), (none.Result, none.Value));
            // The handshake fails against the silent peer.
            Assert.False(new InfoSystem(Peer(null)).DeviceConnect());
        }

        [Fact]
        public void GetImage_ends_a_JPEG_at_FF_D9_03()
        {
            // State and DeviceN are preset to skip DeviceConnect. The reply ends FF D9 03, and the
            // whole reply, including the trailing 03, is kept in StreamData.
            var info = new InfoSystem(Peer(Bytes("\xFF\xD8jpeg\xFF\xD9\x03"))) { State = ConnectionState.Connected, DeviceN = DeviceNames.FV300 };
            var image = info.GetImage();
            Assert.Equal(1, image.Result);
            Assert.Equal(Bytes("\xFF\xD8jpeg\xFF\xD9\x03"), image.StreamData.ToArray());
        }

        [Fact]
        public void A_window_change_keeps_the_size_when_a_bound_read_fails()
        {
            // ack is a Menu reply whose length 0x0B = 11 covers "0MDECWDE06" and CR. on is a Read
            // of DECWDE returning "1". The third reply is a Read of DECWHL returning "00000639".
            byte[] ack = Bytes("\x06\x0B" + "0MDECWDE06\r"), on = Bytes("\x06\x0A" + "0RDECWDE1\r");
            // each time the device takes DECWDE = 1 and reads it back; then it fails DECWVL after
            // DECWHL, and the next time DECWHL and then DECWDT
            var info = new InfoSystem(Peer(ack, on, Bytes("\x06\x11" + "0RDECWHL00000639\r"), null, ack, on, null, null))
            {
                // A 100 ms timeout keeps each unanswered read short. ImageSize is preset so the
                // test can show it is left alone.
                State = ConnectionState.Connected, DeviceN = DeviceNames.FV300, DefaultTimeOut = 100, ImageSize = new Size(640, 480)
            };
            for (int i = 0; i < 2; i++)
            {
                var set = info.SendCommand("DECWDE", "1", CommandTypes.Menu);
                // The set itself still reports 1 and "06" even though the window reads that follow
                // it fail.
                Assert.Equal((1, "06"), (set.Result, set.Value));
            }
            Assert.Equal(new Size(640, 480), info.ImageSize);
        }

        [Fact]
        public void Legacy_stream_finds_its_frames_again_after_a_malformed_one()
        {
            // 4×3 pictures; the 512-byte trailer carries a decode result and ends FF 03 0D 0A
            byte[] frame = Bytes("00040003abcdefghijkl" + "MSGCODE123456\xFF").Concat(new byte[494]).Concat(Bytes("\xFF\x03\r\n")).ToArray();
            // The leading frame has a non-digit width "XXXX" and a junk body, but it ends with the
            // same trailer end as the good frames.
            byte[] stream = Bytes("XXXX0003junk\xFF\x03\r\n").Concat(frame).Concat(frame).ToArray();
            // Peer sends the whole stream as its one reply to the request CameraStart makes.
            var info = new InfoSystem(Peer(stream)) { State = ConnectionState.Connected };
            var types = new List<ResponseType>();
            var idle = new ManualResetEventSlim();
            info.ResponseArrived += (s, e) =>
            {
                lock (types) types.Add(e.Type);
                // The first "TimeOut" error message marks the point where the stream has gone
                // quiet after the frames.
                if (e.Type == ResponseType.ErrorMessage && Encoding.ASCII.GetString(e.Message).StartsWith("TimeOut"))
                    idle.Set();
            };
            Assert.True(info.CameraStart(new Size(4, 3), 100));
            Assert.True(idle.Wait(5000));
            // Both well-formed frames after the malformed one must still raise BarCodeImage.
            lock (types)
                Assert.Equal(2, types.Count(t => t == ResponseType.BarCodeImage));
        }

        [Fact]
        public void Failed_images_give_up_when_the_device_stops_mid_reply()
        {
            // One image: a 4 × 2 header, 8 pixel bytes and 512 parameter bytes.
            byte[] image = Bytes("00040002abcdefgh").Concat(new byte[512]).ToArray();
            byte[] fewer = Bytes("\x06NO02").Concat(image).ToArray(); // two announced, one sent
            byte[] stalled = Bytes("\x06NO01").Concat(image.Take(120)).ToArray(); // stops in the 512 parameter bytes
            // Each short reply is tried over both a loopback socket and a pty.
            var runs = new[] { new InfoSystem(Peer(fewer)), new InfoSystem(Peer(stalled)), new InfoSystem(SerialPeer(fewer)), new InfoSystem(SerialPeer(stalled)) }
                .Select(info =>
                {
                    info.State = ConnectionState.Connected;
                    info.DeviceN = DeviceNames.FV30;
                    // Runs on tasks so that a hang shows up as the WaitAll timeout instead of
                    // blocking the test.
                    return Task.Run(() => info.GetLastFalImages().Result);
                }).ToArray();
            // All four runs must finish within 15 s, and each must report -1.
            Assert.True(Task.WaitAll(runs, 15000));
            Assert.All(runs, r => Assert.Equal(-1, r.Result));
        }

        [Fact]
        public void Serial_replies_that_arrive_in_pieces_are_read_whole()
        {
            // Builds an InfoSystem on a pty peer with the handshake skipped.
            InfoSystem Peered(params byte[][] parts) => new InfoSystem(SerialPeer(parts)) { State = ConnectionState.Connected, DeviceN = DeviceNames.FV30 };
            // The ACK arrives alone and the header, pixels and CR arrive 300 ms later; the result
            // must still be a 4 × 2 bitmap.
            var image = Peered(Bytes("\x06"), Bytes("00040002abcdefgh\r")).GetLastImage();
            Assert.Equal(1, image.Result);
            Assert.Equal(new Size(4, 2), BmpSize(image.StreamImage));
            // "NO" arrives first; the count 01, one image and CR follow 300 ms later.
            var fal = Peered(Bytes("\x06NO"), Bytes("0100040002abcdefgh").Concat(new byte[512]).Concat(Bytes("\r")).ToArray()).GetLastFalImages();
            Assert.Equal((1, 1), (fal.Result, fal.FailImageList.Count));
            // The length 9 covers "0GFW2026" plus the CR, which only arrives in the second part.
            var get = Peered(Bytes("\x06\x09" + "0GFW2026"), Bytes("\r")).SendCommand("INFFMW", CommandTypes.Get);
            Assert.Equal((1, "FW2026"), (get.Result, get.Value));
            // over 40960 bytes, the last ones buffered while the first 38000 are read: the read
            // stops at the buffer's end, so the frame is incomplete
            var longer = Peered(Bytes("\x06\x82\xA2\x18").Concat(Enumerable.Repeat((byte)'x', 37996)).ToArray(), Enumerable.Repeat((byte)'x', 3499).Concat(Bytes("\r")).ToArray())
                .SendCommand("OTS", CommandTypes.Get);
            // Bytes 82 A2 18 announce 0xA218 = 41496 bytes after the four header bytes, 41500 in
            // total. They are sent as 38000 + 3500, and Result 0 is the length-error outcome from
            // the parse test.
            Assert.Equal(0, longer.Result);
        }

        // ---- jobs against the stand-in ----

        [Fact]
        public void DeviceConnect_over_a_socket_reads_the_device()
        {
            var info = Lan();
            // Name, DeviceN and ImageSize are all filled in by DeviceConnect from what the device
            // reports.
            Assert.Equal((ConnectionState.Connected, "FV300", DeviceNames.FV300), (info.State, info.Name, info.DeviceN));
            Assert.Equal(new Size(640, 480), info.ImageSize);
            var v = info.EquipmentVersionInfos;
            Assert.Equal(("Reader-1", "FW20261201", Sn, "DEC3.2.0", "ENG1.4.2"), (v.EquipmentType, v.FirmwareVersion, v.EquipmentSerialNumber, v.DecodingVersion, v.EngineType));
            // MTable is the configuration table read during the handshake; DefaultValue is one of
            // its eleven columns.
            Assert.Equal("400", CommonUtils.GetTableResult(info.ConfigParameters.MTable, "CAMEXP", "DefaultValue"));
            // SetNames numbers the parameter sets from 1.
            Assert.Equal(new Dictionary<int, string> { { 1, "Default" }, { 2, "Line2" } }, info.ConfigParameters.SetNames);
            // ConnectParameters reports the device's serial settings even over a LAN link.
            Assert.Equal(115200, info.ConnectParameters.BaudRate);
        }

        [Fact]
        public void DeviceConnect_over_a_TcpClient()
        {
            Device.Start();
            var client = Keep(new TcpClient());
            client.Connect(IPAddress.Loopback, Device.Port);
            // The TcpClient overload runs the same handshake as the Socket one.
            var info = Connected(new InfoSystem(client));
            Assert.Equal(Sn, info.EquipmentVersionInfos.EquipmentSerialNumber);
        }

        [Fact]
        public void DeviceConnect_over_a_serial_port()
        {
            var info = Connected(new InfoSystem(Serial()));
            Assert.Equal((Sn, new Size(640, 480)), (info.EquipmentVersionInfos.EquipmentSerialNumber, info.ImageSize));
            Assert.Equal("FV300", info.SendCommand("INFTYP", CommandTypes.Read).Value);
        }

        [Fact]
        public void ReadDeviceSn_over_serial_and_socket()
        {
            // ReadDeviceSn works on a link that never went through DeviceConnect.
            Assert.Equal(Sn, new InfoSystem(Serial()).ReadDeviceSn());
            Assert.Equal(Sn, new InfoSystem(Keep(Device.Connect())).ReadDeviceSn());
        }

        [Fact]
        public void Menu_sets_and_Read_reads_back()
        {
            var info = Lan();
            var set = info.SendCommand("TRABAD", "8", CommandTypes.Menu);
            Assert.Equal((1, "06"), (set.Result, set.Value));
            // ConnectParameters is updated right after the set, with no reconnect.
            Assert.Equal(57600, info.ConnectParameters.BaudRate);
            Assert.Equal("8", info.SendCommand("TRABAD", CommandTypes.Read).Value);
            // A Menu set on a read-only tag answers "15" instead of "06".
            Assert.Equal("15", info.SendCommand("INFTYP", "X", CommandTypes.Menu).Value);
            // Puts TRABAD back so later tests start from the baud rate they expect.
            info.SendCommand("TRABAD", "9", CommandTypes.Menu);
            // odd parity with 7 data bits: a new connect reads both
            info.SendCommand("TRAPAR", "1", CommandTypes.Menu);
            info.SendCommand("TRAD&S", "0", CommandTypes.Menu);
            // The parameters are taken from a second, fresh connection before both settings are
            // put back.
            var serial = Lan().ConnectParameters;
            info.SendCommand("TRAD&S", "2", CommandTypes.Menu);
            info.SendCommand("TRAPAR", "0", CommandTypes.Menu);
            Assert.Equal((7, StopBits.One, Parity.Odd), (serial.DataBits, serial.StopBits, serial.Parity));
        }

        [Fact]
        public void UpdateConfig_reads_the_changed_table()
        {
            var info = Lan();
            info.SendCommand("CAMGAN", "7", CommandTypes.Menu);
            // Waits 250 ms after the set before UpdateConfig re-reads the table.
            Thread.Sleep(250);
            Assert.True(info.UpdateConfig());
            Assert.Equal("7", CommonUtils.GetTableResult(info.ConfigParameters.MTable, "CAMGAN", "Value"));
            // Puts CAMGAN back to its earlier value.
            info.SendCommand("CAMGAN", "4", CommandTypes.Menu);
        }

        [Fact]
        public void Control_and_Get_commands_answer()
        {
            var info = Lan();
            var control = info.SendCommand("REMON", "0", CommandTypes.Control);
            // A Control reply's value echoes the tag followed by the value sent.
            Assert.Equal((1, "REMON0", true), (control.Result, control.Value, control.IsSuccess));
            Assert.Equal("FW20261201", info.SendCommand("INFFMW", CommandTypes.Get).Value);
        }

        [Fact]
        public void Download_sends_the_value_after_the_devices_ack_and_Get_reads_a_long_value_back()
        {
            // two tasks with a character list (CDS): over 127 bytes, so Get's reply length is 82 hi lo
            const string longRule = "OCR&TTC2&TRC12;LTP0;TXS10;TXE500;TYS20;TYE400;CHC15;BGT11;HEI110;HEA150;CDS1011,024,0314142;CHC27;BGT20&TRC21;LTP2;TOS5;TOY6;TOA0;ANI1-10;ANA110;BGT10&END";
            // The same round trip runs over LAN and over serial.
            foreach (var info in new[] { Lan(), Connected(new InfoSystem(Serial())) })
            {
                // Saves the current rule so it can be downloaded again at the end.
                string rule = info.SendCommand("OTS", CommandTypes.Get).Value;
                var down = info.SendCommand("OTS", longRule, CommandTypes.Download);
                Assert.Equal((1, true), (down.Result, down.IsSuccess));
                Assert.Equal(longRule, info.SendCommand("OTS", CommandTypes.Get).Value);
                info.SendCommand("OTS", rule, CommandTypes.Download);
            }
        }

        [Fact]
        public void T_command_sets_several_values()
        {
            var info = Lan();
            // A key may be a full tag or the part after its three-letter group: "GAN" is answered
            // as CAMGAN. The reply lists tag=value pairs joined by ';'.
            var t = info.SendCommand("CAMEXP", new Dictionary<string, string> { { "CAMEXP", "500" }, { "GAN", "5" } });
            Assert.Equal((1, "CAMEXP=500;CAMGAN=5"), (t.Result, t.Value));
            Assert.Equal("5", info.SendCommand("CAMGAN", CommandTypes.Read).Value);
            // An unrecognised key gives -2, the same code as an unconnected link.
            Assert.Equal(-2, info.SendCommand("CAMEXP", new Dictionary<string, string> { { "EXPOSURE", "1" } }).Result);
            // Puts exposure and gain back.
            info.SendCommand("CAMEXP", new Dictionary<string, string> { { "EXP", "400" }, { "GAN", "4" } });
        }

        [Fact]
        public void Byte_values_keep_bytes_above_127()
        {
            var info = Lan();
            // The byte overload sends 192 and 168 unchanged. ConnectParameters.IP then shows the
            // dotted form.
            Assert.Equal("06", info.SendCommand("TRAIPA", new byte[] { 192, 168, 1, 20 }, CommandTypes.Menu).Value);
            Assert.Equal("192.168.1.20", info.ConnectParameters.IP);
            Assert.Equal("192.168.1.20", info.SendCommand("TRAIPA", CommandTypes.Read).Value);
            // Puts the address back through the string overload.
            info.SendCommand("TRAIPA", "127.0.0.1", CommandTypes.Menu);
        }

        [Fact]
        public void Sendbytes_and_Receive_carry_a_raw_exchange()
        {
            var info = Lan();
            // Sendbytes sends a frame built with CreateCmd and returns 1.
            Assert.Equal(1, info.Sendbytes(Protocols.CreateCmd(0, "INFNAM", "", CommandTypes.Read)));
            // Receive is told the command type through CommendT before it reads.
            info.CommendT = CommandTypes.Read;
            Assert.True(info.Receive(out string answer, 1000) > 0);
            // The answer is the whole reply text, ending in the tag, the value and CR.
            Assert.EndsWith("INFNAMReader-1\r", answer);
            info.Sendbytes("raw text\r");
            Assert.True(info.Receive(out answer, 1000) > 0);
            // Unframed text sent to Device comes back unchanged.
            Assert.Equal("raw text\r", answer);
        }

        [Fact]
        public void GetImage_takes_a_JPEG()
        {
            var image = Lan().GetImage();
            Assert.Equal((1, ImageResponse.Imageformat.Jpeg), (image.Result, image.ImageFormat));
            // A JPEG starts with FF D8 and must decode at the full window size.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.StreamImage.ToArray().Take(2));
            using (var jpeg = new Bitmap(new MemoryStream(image.StreamImage.ToArray())))
                Assert.Equal(new Size(640, 480), jpeg.Size);
        }

        [Fact]
        public void Last_raw_and_successful_images_come_as_bitmaps()
        {
            var info = Lan();
            // The explicit-size overload is included, and every call must return a window-sized
            // BMP.
            foreach (var image in new[] { info.GetLastImage(), info.GetRawImage(), info.GetLastSucImage(), info.GetLastImage(640, 480) })
            {
                Assert.Equal((1, ImageResponse.Imageformat.Bitmap), (image.Result, image.ImageFormat));
                Assert.Equal(new Size(640, 480), BmpSize(image.StreamImage));
            }
        }

        [Fact]
        public void GetLastImage_of_a_given_size_is_the_picture_GetLastImage_takes()
        {
            var info = Lan();
            byte[] last = info.GetLastImage().StreamImage.ToArray();
            // Asking for the window size explicitly gives the same bytes as the default call.
            Assert.Equal(last, info.GetLastImage(640, 480).StreamImage.ToArray());
        }

        [Fact]
        public void GetLastFalImages_splits_the_failed_images()
        {
            var info = Lan();
            info.GetRawImage();
            var fal = info.GetLastFalImages();
            Assert.Equal(1, fal.Result);
            // Count must agree with the list, and at least one failed image must come back.
            Assert.Equal(fal.Count, fal.FailImageList.Count);
            Assert.True(fal.Count >= 1);
            Assert.All(fal.FailImageList, f => Assert.Equal(new Size(640, 480), BmpSize(f.StreamImage)));
        }

        [Fact]
        public void Camera_stream_raises_images_and_messages_until_stopped()
        {
            var info = Lan();
            var events = new List<ResponseArrivedEventArgs>();
            var done = new ManualResetEventSlim();
            info.ResponseArrived += (s, e) =>
            {
                lock (events) events.Add(e);
                if (e.Type == ResponseType.Message)
                    done.Set();
            };
            // done is set on the first Message event; the stream is then stopped.
            Assert.True(info.CameraStart(info.ImageSize, 200));
            Assert.True(done.Wait(5000));
            info.CameraStop();
            ResponseArrivedEventArgs raw, message;
            lock (events)
            {
                raw = events.First(e => e.Type == ResponseType.RAW);
                message = events.First(e => e.Type == ResponseType.Message);
            }
            Assert.Equal(new Size(640, 480), BmpSize(raw.StreamData));
            // A decode message starts with the serial number and '#'.
            Assert.StartsWith(Sn + "#", Encoding.ASCII.GetString(message.Message));
            // After CameraStop, IsReceiving is false and ordinary commands work again.
            Assert.False(info.IsReceiving);
            Assert.Equal("FV300", info.SendCommand("INFTYP", CommandTypes.Read).Value);
        }

        [Fact]
        public void AutoFocus_and_AutoSetPara_run_and_stop()
        {
            var info = Lan();
            Assert.True(info.AutoFocusStart(1000, out string focus), focus);
            info.AutoFocusStop();
            // AutoFocusStart reports "INFFOC:" followed by the same value a later read of INFFOC
            // returns.
            Assert.Equal(focus, "INFFOC:" + info.SendCommand("INFFOC", CommandTypes.Read).Value);
            Assert.True(info.AutoSetPara(1000));
            info.AutoSetParaStop();
            Assert.Equal("FV300", info.SendCommand("INFTYP", CommandTypes.Read).Value);
            // Puts CAMEXP back to 400 after AutoSetPara.
            info.SendCommand("CAMEXP", "400", CommandTypes.Menu);
        }

        [Fact]
        public void Trigger_takes_a_new_picture()
        {
            var info = Lan();
            byte[] before = info.GetLastImage().StreamData.ToArray();
            info.SendTriggerON();
            info.SendTriggerOFF();
            byte[] after = info.GetLastImage().StreamData.ToArray();
            // The trigger yields a picture of the same size but with different bytes.
            Assert.Equal(before.Length, after.Length);
            Assert.NotEqual(before, after);
        }

        private static string Firmware(int size)
        {
            // Named by size and filled from a Random seeded with that size, so the same size
            // always gives the same bytes.
            string path = Path.Combine(Path.GetTempPath(), "fw" + size + ".bin");
            var data = new byte[size];
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        private static List<int> Update(InfoSystem info, string path)
        {
            var progress = new List<int>();
            // Collects every NValue that ProcessIncreased reports, in order.
            info.ProcessIncreased += (s, e) => progress.Add(e.NValue);
            string message = "";
            Assert.True(info.FirmwareUpdate(path, ref message), message);
            string stored = Path.Combine(Device.Folder, Path.GetFileName(path));
            // Polls for up to 40 × 100 ms = 4 s until the stored copy reaches the source file's
            // length.
            for (int i = 0; i < 40 && !(File.Exists(stored) && new FileInfo(stored).Length == new FileInfo(path).Length); i++)
                Thread.Sleep(100); // YMODEM: the device stores the file after the closing block
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(stored));
            return progress;
        }

        [Fact]
        public void FirmwareUpdate_over_LAN_reports_progress_and_frees_the_file()
        {
            string path = Firmware(3000);
            var progress = Update(Lan(), path);
            // Between 10 and 80 the values rise in six equal steps of 70/6, truncated: 21, 33, 45,
            // 56, 68, 80.
            Assert.Equal(new[] { 0, 10, 21, 33, 45, 56, 68, 80, 90 }, progress);
            // Overwrites the source file once the update has finished with it.
            File.WriteAllBytes(path, new byte[1]);
        }

        [Fact]
        public void FirmwareUpdate_over_serial_by_YMODEM()
        {
            var progress = Update(Connected(new InfoSystem(Serial())), Firmware(2500));
            // This time the values rise from 10 to 80 in three steps of 70/3, truncated: 33, 56,
            // 80.
            Assert.Equal(new[] { 0, 10, 33, 56, 80, 90 }, progress);
        }

        [Fact]
        public void ImageDown_uploads_a_file()
        {
            string path = Firmware(1500);
            // ImageDown returns 1, and the file is stored in Device.Folder under the name given.
            Assert.Equal(1, Lan().ImageDown(path, "picture.bin"));
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(Device.Folder, "picture.bin")));
        }

        [Fact]
        public void DeviceDisConnect_clears_the_device_and_refuses_commands()
        {
            var info = Lan();
            info.DeviceDisConnect();
            // Disconnecting clears Name to null and the serial number to an empty string.
            Assert.Equal((ConnectionState.Disconnected, null, ""), (info.State, info.Name, info.EquipmentVersionInfos.EquipmentSerialNumber));
            Assert.Equal(-2, info.SendCommand("INFTYP", CommandTypes.Read).Result);
        }

        /// <summary>The UDP jobs reach whichever stand-in holds UDP 4096; it must be this run's.</summary>
        private static void AssertDeviceIp(string ip)
        {
            // Reads TRAIPA over a fresh TCP socket, with State set by hand so no handshake is
            // needed.
            using (var socket = Device.Connect())
            {
                string value = new InfoSystem(socket) { State = ConnectionState.Connected }.SendCommand("TRAIPA", CommandTypes.Read).Value;
                Assert.True(value == ip, $"TRAIPA is {value}, not {ip}: does another stand-in hold UDP 4096?");
            }
        }

        [Fact]
        public void DeviceDiscover_finds_the_device_and_sets_its_address()
        {
            Device.Start();
            // No local address is given.
            var discover = new DeviceDiscover(null);
            var found = discover.Search(800, 200, false);
            Assert.Contains("Reader-1", discover.DeviceMessages);
            // At least one reply must have come from UDP port 4096.
            Assert.Contains(found, e => ((IPEndPoint)e).Port == 4096);
            discover.SetTempIpByUdp("", "10.1.2.3", "255.255.0.0", "10.1.0.1");
            Thread.Sleep(100);
            AssertDeviceIp("10.1.2.3");
            discover.SetTempIpByUdp("10.1.2.3", "127.0.0.1", "255.0.0.0", "");
            // two instances on two local addresses search at once; the first ends last and must
            // close its own socket (127.0.0.2:8192, "0200007F:2000" in /proc/net/udp)
            var first = Task.Run(() => new DeviceDiscover(IPAddress.Parse("127.0.0.2")).Search(800, 600, false));
            // The 150 ms delay makes the second search overlap the first one's longer 600 ms wait.
            Thread.Sleep(150);
            Assert.NotEmpty(new DeviceDiscover(IPAddress.Parse("127.0.0.3")).Search(800, 200, false));
            Assert.NotEmpty(first.Result);
            Assert.DoesNotContain("0200007F:2000", File.ReadAllText("/proc/net/udp"));
        }

        [Fact]
        public void NetInterfaceUtils_searches_through_an_interface()
        {
            Device.Start();
            var net = new NetInterfaceUtils();
            // Uses the first interface that is up and has an IPv4 address; on failure the test
            // prints the interface list.
            int index = net.NetInterfaceInfos.FindIndex(i => i.IsUp && !i.Ipv4address.Equals(IPAddress.None));
            Assert.True(index >= 0, net.ToString());
            // a stray one-byte datagram reaches the search socket while it waits for replies
            var search = Task.Run(() => net.SearchDevice(index, 800, 200, false));
            using (var stray = new UdpClient())
                for (int i = 0; i < 3; i++, Thread.Sleep(50))
                    stray.Send(new byte[1], 1, new IPEndPoint(net.NetInterfaceInfos[index].Ipv4address, 8192));
            Assert.Contains(search.Result, d => d.Name == "Reader-1");
            // the same device found by two searches is one device
            Assert.Single(search.Result.Union(net.SearchDevice(index, 800, 200, false)));
            net.SetTempIpByUdp(index, "0.0.0.0", "10.4.5.6", "255.255.0.0", "10.4.0.1");
            Thread.Sleep(100);
            AssertDeviceIp("10.4.5.6");
            net.SetTempIpByUdp(index, "10.4.5.6", "127.0.0.1", "255.0.0.0", "");
        }

        // ---- CommonUtils ----

        private static DataTable Config(params (string tag, string value, string setGet)[] rows)
        {
            // The same eleven columns StringToDataTable requires. Every row gets a non-ASCII
            // FullTagCh so the tests can check that the text survives saving and opening.
            var table = new DataTable();
            foreach (string c in "FullTag,FullTagCh,Value,ValueRange,CmdType,ValueRefKey,Set_Get,Group,Unit,DefaultValue,Remark".Split(','))
                table.Columns.Add(c);
            foreach (var r in rows)
                table.Rows.Add(r.tag, "名称", r.value, "1-9", "M", "", r.setGet, "CAM", "", "", "");
            return table;
        }

        [Fact]
        public void Config_csv_saves_opens_and_compares()
        {
            string path = Path.Combine(Path.GetTempPath(), "sdk2-config.csv");
            var mine = Config(("CAMEXP", "400", "0"), ("CAMGAN", "4", "0"), ("INFTYP", "FV300", "1"));
            var sets = new List<string> { "### Line 2", "TGluZTI=", "###A", "QQ==" };
            CommonUtils.SaveCsv(mine, path);
            // Saving the list after the table keeps the table in the file: OpenCsv returns both.
            CommonUtils.SaveCsv(sets, path);
            CommonUtils.OpenCsv(path, out DataTable table, out List<string> list);
            Assert.Equal(mine.Rows.Cast<DataRow>().Select(r => r.ItemArray), table.Rows.Cast<DataRow>().Select(r => r.ItemArray));
            Assert.Equal(sets, list);
            CommonUtils.SaveCsv(mine, path);
            // The single-result OpenCsv keeps the non-ASCII name intact.
            Assert.Equal("名称", CommonUtils.OpenCsv(path).Rows[0]["FullTagCh"]);

            var theirs = Config(("CAMEXP", "500", "0"), ("CAMGAN", "4", "0"), ("INFTYP", "FV300", "1"));
            // GetEffTable keeps the rows whose Set_Get is "0", whether or not their values differ,
            // and drops INFTYP, whose Set_Get is "1".
            Assert.Equal(new[] { "CAMEXP", "CAMGAN" }, CommonUtils.GetEffTable(mine, theirs).Rows.Cast<DataRow>().Select(r => r["FullTag"]));
            // GetDiffTable keeps only CAMEXP, the one row whose value differs, and returns it with
            // mine's value of 400.
            Assert.Equal(new object[] { "CAMEXP", "名称", "400" }, CommonUtils.GetDiffTable(mine, theirs).Rows[0].ItemArray.Take(3));

            var other = new List<string> { "###Line2", "TGluZTI=", "###A", "Qg==" };
            string line2 = "";
            Assert.True(CommonUtils.ReadDSet(sets, "Line2", ref line2));
            Assert.Equal("Line2", line2);
            // GetEffList returns only the Line2 set and GetDiffList only the A set, whose entries
            // differ between the two lists.
            Assert.Equal(new Dictionary<string, string> { { "Line2", "Line2" } }, CommonUtils.GetEffList(sets, other));
            Assert.Equal(new Dictionary<string, string> { { "A", "A" } }, CommonUtils.GetDiffList(sets, other));
        }

        [Fact]
        public void Conversions_between_bytes_hex_text_and_versions()
        {
            // Hex digits are uppercase with a space between bytes; the second call starts at index
            // 1 and takes 2 bytes.
            Assert.Equal("0A FF", CommonUtils.BytesToHex(new byte[] { 10, 255 }));
            Assert.Equal("FF 01", CommonUtils.BytesToHex(new byte[] { 10, 255, 1 }, 1, 2));
            Assert.Equal(new byte[] { 10, 255 }, CommonUtils.HexToBytes("0A FF"));
            // StrToHex writes no separators: 'A' gives 41 and '\n' gives 0A.
            Assert.Equal("410A", CommonUtils.StrToHex("A\n"));
            // 41 becomes 'A', the zero byte becomes a space, and the trailing odd digit 4 is
            // dropped.
            Assert.Equal("A ", CommonUtils.HexToStr("41004"));
            // Starting at index 1, the bytes C0 and 01 come back as single chars.
            Assert.Equal("\xC0\x01", CommonUtils.BytesToCharString(new byte[] { 9, 0xC0, 1 }, 1, 3));
            // A char above 255 becomes FF, and an empty string gives one zero byte.
            Assert.Equal(new byte[] { 0xC0, 0xFF }, CommonUtils.Getbytes("\xC0中"));
            Assert.Equal(new byte[1], CommonUtils.Getbytes(""));
            Assert.Equal("\xC0z", CommonUtils.Base64ToString(CommonUtils.StringtoBase64("\xC0z")));
            // An octet of 300 is kept mod 256, giving 44; an address with only three parts gives
            // four zero bytes.
            Assert.Equal(new byte[] { 192, 168, 1, 44 }, CommonUtils.IpToBytes("192.168.1.300"));
            Assert.Equal(new byte[4], CommonUtils.IpToBytes("1.2.3"));
            // Parts are compared as numbers, so 10 beats 9 and V1.7.9 is below V2.0. A null
            // version compares as 0.
            Assert.Equal((1, -1, 0), (CommonUtils.CompareVersion("V1.2.10", "V1.2.9"), CommonUtils.CompareVersion("V1.7.9", "V2.0"), CommonUtils.CompareVersion(null, "V1")));
        }
    }
}
