/*
 * Wraps one device link (serial port, raw socket or TcpClient) and sends every read and write to
 * SerSystem or LanSystem according to ConnectT. DeviceConnect first loads the device's
 * configuration table through UpdateConfig, which sets the model, trigger strings, expected image
 * size and port settings. It then reads the serial number, info fields, MAC address and config set
 * names. Commands go through SendCommand, which picks an exchange by CommandTypes and refuses to
 * send while disconnected or streaming; acknowledged menu writes are copied back into the cached
 * settings by Update. CameraStart runs one of three background loops that parse framed units from
 * the stream and raise ResponseArrived, and IsReceiving is the shared flag that both blocks other
 * commands and stops those loops.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Linq;

namespace Dorrovan.SDK2
{
	public class InfoSystem
	{
		/// <summary>
		/// While true, SendCommand returns -2 for every type except Menu, which is sent without
		/// waiting for a reply, and most other public calls return -2 or send nothing. The receiver
		/// loops run only while it stays true, so clearing it is how streaming is stopped.
		/// </summary>
		public bool IsReceiving { get; protected set; }

		/// <summary>
		/// Holds the type of the last command sent. Receive reads it to choose how the reply is
		/// framed, so it has to be set before Receive runs; SendCommandOnly sets it on every send.
		/// </summary>
		public CommandTypes CommendT { get; set; }

		public ConnectionState State { get; set; }

		/// <summary>
		/// Selects the transport in every dispatch method. After DeviceDisConnect sets it to None,
		/// those methods fall to their default branch: -2 for sends and reads, -1 for Receive, and
		/// 0 bytes available.
		/// </summary>
		private ConnectType ConnectT;

		/// <summary>
		/// 0 for serial, 1 for a socket; the TcpClient constructor does not set it, so it stays 0.
		/// DeviceConnect sets 2 for FV50 or FV30 on a serial link when the CCM reply starts with
		/// "2", and CameraStart allows streaming over serial only in that mode. UpdateConfig gives
		/// mode 0 a 2000 ms cache window.
		/// </summary>
		public int ConnectMode { get; private set; }

		/// <summary>
		/// Timeout used by the SendCommand overloads that take no time argument and by
		/// ReadSerialNumber. It is 1000 for serial links and 2000 for network links.
		/// </summary>
		public int DefaultTimeOut;

		/// <summary>
		/// SendCommandOnly turns this into one byte for Protocols.CreateCmd, so any value outside
		/// 0..255 makes Convert.ToByte throw an OverflowException.
		/// </summary>
		public int DeviceAddress;

		public string Name { get; private set; }

        public DeviceNames DeviceN { get; set; }

		public DeviceInfo EquipmentVersionInfos { get; private set; }

        public Connector ConnectParameters { get; private set; }

        public ConfigFile ConfigParameters { get; private set; }

		/// <summary>
		/// Expected frame dimensions. UpdateConfig and ParameterParse set them from the decode
		/// window or from per-model defaults. The receiver loops overwrite them from each RAW
		/// header, and FvGetLastImage and FvGetLastFalImages overwrite them from each image read.
		/// </summary>
		public Size ImageSize;

		/// <summary>
		/// When non-empty, DeviceConnect shows this in DeviceInfo in place of Name. UpdateConfig
		/// fills it from INFNAM.
		/// </summary>
		public string ShowName;

		private readonly SerSystem _serSystem;

		private readonly LanSystem _lanSystem;

		/// <summary>
		/// Version string read from INFSLV. On network links, CameraStart uses the tagged receiver
		/// when CommonUtils.CompareVersion ranks it above V1.7.9, and the header-only receiver
		/// otherwise.
		/// </summary>
		private string _SLV;

		private Thread _imageAutoReceiveThread;

        public event ResponseArrivedHandler ResponseArrived;

        public event ProcessIncreasedEventHandle ProcessIncreased;

		private bool isSimple;

		/// <summary>
		/// Trigger-on text, sent unframed by SendTriggerON. UpdateConfig replaces it with a
		/// hex-decoded table value, and an acknowledged INSTRI write replaces it with the written
		/// value.
		/// </summary>
		private string m_TON = "TON";

		private string m_TOFF = "TOFF";

		/// <summary>
		/// Collects diagnostics from the connect and config steps, each starting on a new line. The
		/// too-old-ROM case in UpdateConfig overwrites it, and DeviceDisConnect clears it.
		/// </summary>
		public string m_Message = string.Empty;

		/// <summary>
		/// Windows IP Helper function that resolves an IPv4 address to a hardware address through
		/// ARP. A return value of 0 means success.
		/// </summary>
		[DllImport("iphlpapi.dll", ExactSpelling = true)]
		private static extern int SendARP(uint destIP, uint srcIP, byte[] macAddress, ref uint macAddressLength);

		/// <summary>
		/// A start value far in the past, so the age test in UpdateConfig fails until the first
		/// full load succeeds and sets this.
		/// </summary>
		private DateTime lastConfigUpdateTime = new DateTime(1970, 1, 1);

        public string SdkVersion { get; } = "1.9.7";

		/// <summary>
		/// A serial link starts in ConnectMode 0 with timeout 1000. No I/O happens until
		/// DeviceConnect runs.
		/// </summary>
		public InfoSystem(SerialPort serialPort)
		{
			_serSystem = new SerSystem(serialPort);
			ConnectT = ConnectType.SerialPort;
			ConnectMode = 0;
			DefaultTimeOut = 1000;
			DeviceAddress = 2;
			State = ConnectionState.Disconnected;
			IsReceiving = false;
		}

		/// <summary>
		/// A raw socket link starts in ConnectMode 1 with timeout 2000.
		/// </summary>
		public InfoSystem(Socket tcpSocket)
		{
			_lanSystem = new LanSystem(tcpSocket);
			ConnectT = ConnectType.TcpSocket;
			ConnectMode = 1;
			DefaultTimeOut = 2000;
			DeviceAddress = 2;
			State = ConnectionState.Disconnected;
			IsReceiving = false;
		}

		/// <summary>
		/// Unlike the socket constructor, this leaves ConnectMode at 0, so UpdateConfig's 2000 ms
		/// cache window also applies to TcpClient links.
		/// </summary>
		public InfoSystem(TcpClient tcpClient)
		{
			_lanSystem = new LanSystem(tcpClient);
			ConnectT = ConnectType.Tcpclient;
			DefaultTimeOut = 2000;
			DeviceAddress = 2;
			State = ConnectionState.Disconnected;
			IsReceiving = false;
		}

		/// <summary>
		/// Static helper; it needs no connection. Any nonzero SendARP result becomes an exception,
		/// which DeviceConnect catches.
		/// </summary>
		public static byte[] GetMacAddress(IPAddress address)
		{
			// The buffer is six bytes because that is a MAC address. On success, SendARP reports
			// the filled length in macAddressLength.
			byte[] macAddress = new byte[6];
			uint macAddressLength = (uint)macAddress.Length;
			byte[] addressBytes = address.GetAddressBytes();
			if (SendARP(((uint)addressBytes[3] << 24) + ((uint)addressBytes[2] << 16) + ((uint)addressBytes[1] << 8) + addressBytes[0], 0u, macAddress, ref macAddressLength) != 0)
			{
				throw new Exception("The ARP request failed.");
			}
			return macAddress;
		}

        /// <summary>
        /// Returns true once the configuration table has loaded; everything after that point only
        /// adds information. On failure it sends the stop and trigger-off commands and marks the
        /// link Disconnected.
        /// </summary>
        public bool DeviceConnect()
        {
            // Connecting is required here, not Disconnected. SendCommand refuses to send while
            // Disconnected, and UpdateConfig's SFL query must get through.
            State = ConnectionState.Connecting;
            // Fresh empty objects mean UpdateConfig's cache test sees a table with no columns and
            // always reloads. Later lookups also cannot see a previous device's values.
            ConnectParameters = new Connector(0, 0, StopBits.One, Parity.None, "0.0.0.0", "0.0.0.0");
            EquipmentVersionInfos = new DeviceInfo("", "", "", "", "");
            ConfigParameters = new ConfigFile(new DataTable(), new List<string>(), new Dictionary<int, string>());
            if (UpdateConfig())
            {
                State = ConnectionState.Connected;
                string SN;
                if (!this.isSimple)
                {
                    // SNH is read as a Get command. A failed read appends a note to m_Message and
                    // keeps the placeholder serial number.
                    CommandResponse commandResponse = SendCommand("SNH", CommandTypes.Get);
                    if (commandResponse.Result > 0)
                    {
                        SN = commandResponse.Value;
                    }
                    else
                    {
                        this.m_Message += "\nNO SN Number";
                        SN = "无";
                    }
                }
                else
                {
                    SN = "无";
                }

                string firmware = "无";
                string decoding = "无";
                string engine = "无";
                // Each info field keeps the placeholder unless the table lookup for its key
                // returns a non-empty string.
                string tableFirmware = CommonUtils.GetTableResult(ConfigParameters.MTable, "INFFMW", "Value");
                if (tableFirmware != string.Empty)
                {
                    firmware = tableFirmware;
                }
                string tableDecoding = CommonUtils.GetTableResult(ConfigParameters.MTable, "INFDEC", "Value");
                if (tableDecoding != string.Empty)
                {
                    decoding = tableDecoding;
                }
                string tableEngine = CommonUtils.GetTableResult(ConfigParameters.MTable, "INFENG", "Value");
                if (tableEngine != string.Empty)
                {
                    engine = tableEngine;
                }
                // Prefers the INFNAM display name and falls back to the INFTYP model name.
                string name = string.IsNullOrEmpty(ShowName) ? Name : ShowName;
                EquipmentVersionInfos = new DeviceInfo(name, firmware, SN, decoding, engine);
                if (ConnectT == ConnectType.Tcpclient || ConnectT == ConnectType.TcpSocket)
                {
                    try
                    {
                        // The endpoint text has the form host:port and is cut at the first ':' to
                        // get the host. An IPv6 endpoint, a parse error or a failed ARP request
                        // all end in the catch, which leaves the MAC empty.
                        byte[] macAddress = GetMacAddress(IPAddress.Parse(_lanSystem._EndPoint.ToString().Substring(0, _lanSystem._EndPoint.ToString().IndexOf(':'))));
                        // Formats the address as uppercase two-digit hex pairs joined by colons,
                        // for example bytes 0, 26, 43 give "00:1A:2B".
                        string macStr = string.Join(":", macAddress.Select<byte, string>(z => z.ToString("X2")).ToArray<string>());
                        EquipmentVersionInfos.DeviceMacAddress = macStr;
                    }
                    catch
                    {
                        EquipmentVersionInfos.DeviceMacAddress = string.Empty;
                    }
                }
                if (!isSimple)
                {
                    // The CFN reply lists named configuration sets. ConfigFileNames parses it into
                    // ConfigParameters.SetNames.
                    CommandResponse commandResponse2 = SendCommand("CFN", CommandTypes.Get);
                    if (commandResponse2.Result > 0)
                    {
                        ConfigFileNames(commandResponse2.Value);
                    }
                    else
                    {
                        this.m_Message = this.m_Message + "\nCFN Get Fail|" + commandResponse2.Result.ToString();
                    }
                }
                // Only FV50 and FV30 on a serial link query CCM. A reply starting with "2" sets
                // mode 2, which CameraStart needs before it will start the USB receiver; any other
                // reply, or a failed query, leaves mode 0.
                if (this.DeviceN == DeviceNames.FV50 || this.DeviceN == DeviceNames.FV30)
                {
                    if (this.ConnectT == ConnectType.SerialPort && !isSimple)
                    {
                        this.ConnectMode = 0;
                        CommandResponse commandResponse3 = this.SendCommand("CCM", CommandTypes.Get);
                        if (commandResponse3.Result > 0)
                        {
                            if (commandResponse3.Value.StartsWith("2"))
                            {
                                this.ConnectMode = 2;
                            }
                        }
                        else
                        {
                            this.m_Message = this.m_Message + "\nCCM Get Fail|" + commandResponse3.Result.ToString();
                        }
                    }
                }
                // Returns true even when SNH, CFN or CCM failed; those failures are only noted in
                // m_Message.
                return true;
            }

            // These are sent while State is still Connecting, because SendTriggerOFF sends nothing
            // once State is Disconnected.
            SendCancelCmd();
            State = ConnectionState.Disconnected;
            return false;
        }

        #region  SendCancelCmd

        /// <summary>
        /// Sends the streaming-off command with the short sleeps around it, then the trigger-off
        /// text. It must run before State becomes Disconnected, or the trigger-off text is not
        /// sent.
        /// </summary>
        private void SendCancelCmd()
        {
            Thread.Sleep(5);
            this.SendCommandOnly("CSMOFF", "", CommandTypes.Control);
            Thread.Sleep(20);
            SendTriggerOFF();
        }
        #endregion //SendCancelCmd


        /// <summary>
        /// Only resets cached state: it sends nothing and does not touch the port or socket
        /// objects. Because ConnectT becomes None, later transport calls take their default
        /// branches until the object is rebuilt.
        /// </summary>
        public void DeviceDisConnect()
		{
			ConnectT = ConnectType.None;
			State = ConnectionState.Disconnected;
			m_Message = string.Empty;
			Name = (_SLV = null);
			ShowName = null;
			EquipmentVersionInfos = new DeviceInfo("", "", "", "", "");
			ImageSize = new Size(0, 0);
			ConfigParameters = new ConfigFile(new DataTable(), new List<string>(), new Dictionary<int, string>());
			ConnectParameters = new Connector(0, 0, StopBits.One, Parity.None, "0.0.0.0", "0.0.0.0");
		}

		/// <summary>
		/// Result -2 means nothing was sent, either because the link is Disconnected or because it
		/// is receiving and the command is not Menu. Get and Download use their own helpers. Every
		/// other type is one send followed by one Receive, timed from before the send.
		/// </summary>
		public CommandResponse SendCommand(string cmdStr, string cmdval, CommandTypes type, int time)
		{
			int result = -2;
			string typeName = type.ToString();
			// CommendT is set before the branch because Receive reads it to pick the reply framing
			// for this command.
			CommendT = type;
			CommandResponse commandResponse;
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
                CommandTypes commendT = CommendT;
                if (commendT == CommandTypes.Get)
                {
                    commandResponse = this.SendGCommand(cmdStr, cmdval, time);
                }
                else if (commendT == CommandTypes.Download)
                {
                    commandResponse = this.SendDCommand(cmdStr, cmdval, time);
                }
                else
                {
                    DateTime now = DateTime.Now;
                    result = this.SendCommandOnly(cmdStr, cmdval, type);
                    if (result > 0)
                    {
                        string answerstr;
                        result = this.Receive(out answerstr, time);
                        commandResponse = new CommandResponse(result, answerstr, DateTime.Now.Subtract(now));
                    }
                    else
                    {
                        commandResponse = new CommandResponse(result, DateTime.Now.Subtract(now));
                    }
                }
            }
			else if (State != ConnectionState.Disconnected && IsReceiving)
			{
				DateTime now2 = DateTime.Now;
				// While streaming, a Menu command is written into the stream but its reply is not
				// read, so the response carries the send result and no value.
				if (CommendT == CommandTypes.Menu)
				{
					result = this.SendCommandOnly(cmdStr, cmdval, type);
					commandResponse = new CommandResponse(result, DateTime.Now.Subtract(now2));
				}
				else
				{
					commandResponse = new CommandResponse(result, new TimeSpan(0L));
				}
			}
			else
			{
				commandResponse = new CommandResponse(result, new TimeSpan(0L));
			}
			// Every type name starting with "M" passes this test. A write that came back with
			// result 1 and value "06" is copied into the cached ConnectParameters, ImageSize or
			// trigger strings by Update, so the cache follows what the device accepted.
			if (typeName.StartsWith("M") && commandResponse.Result == 1 && commandResponse.Value == "06")
			{
				Update(cmdStr, cmdval);
			}
			return commandResponse;
		}

		/// <summary>
		/// The bytes are turned into a string by CommonUtils.BytesToCharString over the whole array
		/// and then take the string path. A null array throws on value.Length.
		/// </summary>
		public CommandResponse SendCommand(string cmdStr, byte[] value, CommandTypes type, int time)
		{
			string cmdval = CommonUtils.BytesToCharString(value, 0, value.Length);
			return SendCommand(cmdStr, cmdval, type, time);
		}

		public CommandResponse SendCommand(string cmdStr, byte[] value, CommandTypes type)
		{
			return SendCommand(cmdStr, value, type, DefaultTimeOut);
		}

		public CommandResponse SendCommand(string cmdStr, string value, CommandTypes type)
		{
			return SendCommand(cmdStr, value, type, DefaultTimeOut);
		}

		public CommandResponse SendCommand(string cmdStr, CommandTypes type)
		{
			return SendCommand(cmdStr, "", type, DefaultTimeOut);
		}

		/// <summary>
		/// Goes straight to SendTCommand, without the State and IsReceiving test that the other
		/// overloads apply.
		/// </summary>
		public CommandResponse SendCommand(string cmdStr, Dictionary<string, string> valueT)
		{
			return SendTCommand(cmdStr, valueT, DefaultTimeOut);
		}

		/// <summary>
		/// Sends PHTSHT and then reads until one of the model's end tags is seen (see ImageReceive
		/// by name). The stream is attached to the response only when the send succeeded.
		/// </summary>
		public ImageResponse GetImage()
		{
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
			TimeSpan zero = new TimeSpan(0L);
			int num = -2;
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				DateTime now = DateTime.Now;
				num = SendCommandOnly("PHTSHT", "", CommandTypes.Control);
				if (num > 0)
				{
					// ImageReceive fills the same stream that is returned, so the image bytes are
					// whatever the transport wrote up to the end tag.
					num = ImageReceive(DeviceN, ref stream);
					return new ImageResponse(num, stream, DateTime.Now.Subtract(now));
				}
				return new ImageResponse(num, DateTime.Now.Subtract(now));
			}
			return new ImageResponse(num, zero);
		}

		/// <summary>
		/// Network-only path. FvGetLastImage sends with LanSendbytes and reads a fixed byte count,
		/// so on a serial link the send returns -2 and no image is read.
		/// </summary>
		public ImageResponse GetLastImage(int width, int height)
		{
            ImageResponse result;
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				result = FvGetLastImage(width, height);
			}
			else
			{
				result = new ImageResponse(-2, new TimeSpan(0L));
			}
			return result;
		}

		/// <summary>
		/// The request bytes are already framed and are sent as they are, without
		/// Protocols.CreateCmd or DeviceAddress. Width and height come from the image the transport
		/// reads.
		/// </summary>
		public ImageResponse GetLastImage()
		{
            ImageResponse result;
			byte[] cmd = new byte[]
			{
				2,
				71,
				13,
				76,
				73,
				77,
				3
			};
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				result = FvGetLastImage(cmd);
			}
			else
			{
				result = new ImageResponse(-2, new TimeSpan(0L));
			}
			return result;
		}

		/// <summary>
		/// Same route as GetLastImage, with a different pre-framed request.
		/// </summary>
		public ImageResponse GetRawImage()
		{
            ImageResponse result;
			byte[] cmd = new byte[]
			{
				2,
				67,
				13,
				82,
				65,
				87,
				73,
				77,
				71,
				3
			};
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				result = FvGetLastImage(cmd);
			}
			else
			{
				result = new ImageResponse(-2, new TimeSpan(0L));
			}
			return result;
		}

		/// <summary>
		/// Only the listed FV models send the request. Every other model gets -2 without any I/O.
		/// </summary>
		public ImageResponse GetLastSucImage()
		{
            ImageResponse result;
			byte[] cmd = new byte[]
			{
				2,
				71,
				13,
				83,
				85,
				67,
				3
			};
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				switch (DeviceN)
				{
				case DeviceNames.FV400:
				case DeviceNames.FV300:
				case DeviceNames.FV200:
				case DeviceNames.FV100:
				case DeviceNames.FV500:
				case DeviceNames.FV50:
				case DeviceNames.FV30:
					result = FvGetLastImage(cmd);
					break;
				default:
					result = new ImageResponse(-2, new TimeSpan(0L));
					break;
				}
			}
			else
			{
				result = new ImageResponse(-2, new TimeSpan(0L));
			}
			return result;
		}

		/// <summary>
		/// Same model gate as GetLastSucImage. FvGetLastFalImages then picks the single-image or
		/// the list reader.
		/// </summary>
		public ImageResponse GetLastFalImages()
		{
            ImageResponse result;
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				switch (DeviceN)
				{
				case DeviceNames.FV400:
				case DeviceNames.FV300:
				case DeviceNames.FV200:
				case DeviceNames.FV100:
				case DeviceNames.FV500:
				case DeviceNames.FV50:
				case DeviceNames.FV30:
					result = FvGetLastFalImages();
					break;
				default:
					result = new ImageResponse(-2, new TimeSpan(0L));
					break;
				}
			}
			else
			{
				result = new ImageResponse(-2, new TimeSpan(0L));
			}
			return result;
		}

		/// <summary>
		/// FileDownload supports only network links, so a serial link returns -2 even when
		/// connected.
		/// </summary>
		public int ImageDown(string path, string filename)
		{
			int result;
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				result = FileDownload(path, filename);
			}
			else
			{
				result = -2;
			}
			return result;
		}

        /// <summary>
        /// Returns false when already receiving, or on a serial link not in ConnectMode 2.
        /// Otherwise it creates a background thread named ImageReceiveThread running the USB loop
        /// (serial), the tagged loop (network, _SLV above V1.7.9) or the older header-only loop.
        /// </summary>
        public bool CameraStart(Size imageSize, int timeout)
        {
            if (IsReceiving)
            {
                return false;
            }
            if (ConnectT == ConnectType.SerialPort)
            {
                if (ConnectMode == 2)
                {
                    this._imageAutoReceiveThread = new Thread(delegate()
                    {
                        this.UsbImageAutoReceiveThread(timeout);
                    })
                    {
                        IsBackground = true,
                        Name = "ImageReceiveThread"
                    };
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (CommonUtils.CompareVersion(this._SLV, "V1.7.9") == 1)
                {
                    this._imageAutoReceiveThread = new Thread(delegate()
                    {
                        this.NewImageAutoReceiveThread(timeout);
                    })
                    {
                        IsBackground = true,
                        Name = "ImageReceiveThread"
                    };
                }
                else
                {
                    this._imageAutoReceiveThread = new Thread(delegate()
                    {
                        this.ImageAutoReceiveThread(timeout);
                    })
                    {
                        IsBackground = true,
                        Name = "ImageReceiveThread"
                    };
                }
            }
            // The receiver thread starts before the start command is sent, so no early frame is
            // missed. If the send fails, the thread is left running until its own timeout.
            // IsReceiving is set before it runs, so a CameraStop or CameraStart right away sees it.
            this.IsReceiving = true;
            this._imageAutoReceiveThread.Start();
            // Only a negative send result counts as failure here, unlike SendCommand, where zero
            // is also a failure.
            if (this.SendCommandOnly("CSMON", "", CommandTypes.Control) < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears IsReceiving first so the receiver loop leaves its while test, then sends CSMOFF
        /// and drains the link. It reads any buffered bytes into a 30000-byte scratch array and
        /// stops after 41 empty 5 ms polls in a row, about 200 ms of silence. Exceptions are
        /// swallowed, which matters because the receiver loops call this from their own error
        /// paths.
        /// </summary>
        public void CameraStop()
        {
            try
            {
                this.IsReceiving = false;
                // When a receiver loop calls this, its thread is the one alive, so the loop sends
                // CSMOFF and drains the link itself before returning to its while test.
                if (this._imageAutoReceiveThread != null && this._imageAutoReceiveThread.IsAlive)
                {
                    this.SendCommandOnly("CSMOFF", "", CommandTypes.Control);
                    this._imageAutoReceiveThread = null;
                    byte[] datas = new byte[30000];
                    int num = 0;
                    while (true)
                    {
                        if (this.BytesToRead() <= 0)
                        {
                            Thread.Sleep(5);
                            // The counter is reset whenever data arrives, so only an unbroken run
                            // of empty polls ends the drain.
                            if (num++ <= 40)
                            {
                                continue;
                            }
                            break;
                        }
                        num = 0;
                        this.Readbytes(datas, 0, datas.Length, -1);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// Raised synchronously. For streamed data the handler runs on the receiver thread, and no
		/// further bytes are read until it returns.
		/// </summary>
		private void RaiseResponseArrivedEvent(ResponseType type, MemoryStream datasStream, byte[] message)
		{
            this.ResponseArrived?.Invoke(this, new ResponseArrivedEventArgs(type, datasStream, message));
        }

		private void RaiseResponseArrivedEvent(ResponseType type, MemoryStream datasStream, byte[] message, double imageSpeed)
		{
            this.ResponseArrived?.Invoke(this, new ResponseArrivedEventArgs(type, datasStream, message, imageSpeed));
        }

		/// <summary>
		/// Older network receiver. Each frame is an 8-character ASCII header (4 digits width, 4
		/// digits height, each 1..2999), then width*height pixel bytes and a 512-byte trailer. The
		/// loop grows one MemoryStream until it holds a frame, converts the pixels to a BMP stream
		/// and raises the event. On a framing error it clears inSync and scans for the four-byte
		/// marker in array2 before reading the next header.
		/// </summary>
		private void ImageAutoReceiveThread(int timeout)
		{
			DateTime dateTime = DateTime.Now;
			// Ring of the last five frame intervals in milliseconds; num is the next slot to
			// write.
			int[] array = new int[5];
			int num = 0;
			int pixelCount = 0;
			int trailerLength = 512;
			// Starts from the configured ImageSize until the first header arrives. For example,
			// 1280x1024 gives 1310720 + 512 = 1311232 bytes per frame.
			int frameLength = ImageSize.Width * ImageSize.Height + trailerLength;
			bool inSync = true;
			MemoryStream memoryStream = new MemoryStream();
			bool awaitingHeader = true;
			// Counts empty polls in a row, each followed by a 5 ms sleep. The timeout argument is
			// therefore a poll count: 200 waits about one second without data before the timeout
			// event.
			int idlePolls = 0;
			// Number of SocketExceptions tolerated within one frame. It is reset to 10 after each
			// complete frame.
			int retriesLeft = 10;
			while (IsReceiving)
			{
				if (BytesToRead() < 1)
				{
					idlePolls++;
					if (idlePolls <= timeout)
					{
						Thread.Sleep(5);
						continue;
					}
					IsReceiving = false;
					RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("TimeOut to receive image data,pls check network connection"));
					CameraStop();
					return;
				}
				else
				{
					idlePolls = 0;
					// The scan reads one byte at a time. num7 is the index of the next marker byte
					// expected, and a match also needs the previous byte to equal the marker byte
					// before it. The scan therefore ends once the last four bytes read equal the
					// whole marker. Skipped bytes are kept so the 2,000,000-byte error event can
					// carry them.
					if (!inSync)
					{
						byte[] array2 = new byte[]
						{
							byte.MaxValue,
							3,
							13,
							10
						};
						int num7 = 1;
						int num8 = 0;
						byte b = 0;
						byte[] array3 = new byte[1];
						while (num7 < 4)
						{
							Readbytes(array3, 0, 1, -1);
							if (array3[0] == array2[num7] && b == array2[num7 - 1])
							{
								num7++;
							}
							else
							{
								num7 = 1;
							}
							b = array3[0];
							num8++;
							memoryStream.WriteByte(b);
							if (num8 > 2000000)
							{
								IsReceiving = false;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Data Error"));
								CameraStop();
								break;
							}
						}
						// The skipped bytes belong to no frame; the next one starts in a fresh buffer.
						memoryStream = new MemoryStream();
						inSync = true;
					}
					int num9 = BytesToRead();
					int num10;
					// A header is read only once all 8 bytes are buffered; until then the loop
					// sleeps 2 ms and polls again.
					if (awaitingHeader)
					{
						if (num9 >= 8)
						{
							num10 = 8;
						}
						else
						{
							Thread.Sleep(2);
							continue;
						}
					}
					else
					{
						if (num9 <= 0)
						{
							continue;
						}
						// Reads everything buffered but never past the frame end. With frameLength
						// 1311232, 1311000 bytes stored and 5000 buffered, 232 are read. If the
						// stream already holds the full frame, the size is forced to 1 so no
						// zero-length read is issued.
						if (frameLength - (int)memoryStream.Length > num9)
						{
							num10 = num9;
						}
						else
						{
							num10 = ((frameLength - (int)memoryStream.Length > 0) ? (frameLength - (int)memoryStream.Length) : 1);
						}
					}
					byte[] array4 = new byte[num10];
					try
					{
						int num11 = Readbytes(array4, 0, array4.Length, -1);
						if (awaitingHeader && num11 == 8)
						{
							string text = Encoding.ASCII.GetString(array4);
							int dimension;
							// A width or height that does not parse, or lies outside 1..2999,
							// raises an error event and clears inSync. awaitingHeader stays true,
							// so after the resync scan the next 8 bytes are read as a new header.
							if (!int.TryParse(text.Substring(0, 4), out dimension))
							{
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("old Image Format ErrorX"));
								inSync = false;
							}
							else if (!(dimension > 0 && dimension < 3000))
							{
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorXL"));
								inSync = false;
							}
							else
							{
								ImageSize.Width = dimension;
								if (!int.TryParse(text.Substring(4, 4), out dimension))
								{
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorY"));
									inSync = false;
								}
								else if (!(dimension > 0 && dimension < 3000))
								{
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorYL"));
									inSync = false;
								}
								else
								{
									ImageSize.Height = dimension;
									pixelCount = ImageSize.Width * ImageSize.Height;
									frameLength = ImageSize.Width * ImageSize.Height + trailerLength;
									awaitingHeader = false;
								}
							}
						}
						else
						{
							// A read of zero bytes is taken to mean the link has closed, and
							// streaming stops.
							if (num11 == 0)
							{
								IsReceiving = false;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("DisConnected"));
								CameraStop();
								break;
							}
							memoryStream.Write(array4, 0, num11);
							int num12 = (int)memoryStream.Length;
							// Caps the buffered frame at 10,000,000 bytes, which stops a runaway
							// frame when the length taken from the header does not match the data.
							if (num12 >= 10000000)
							{
								IsReceiving = false;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Data Length > 10M"));
								CameraStop();
								break;
							}
							// Every fifth frame, imageSpeed becomes the pixel count times 5 frames
							// divided by the summed milliseconds of the last five intervals, in
							// units of 1024*1024 bytes per second. For example, 1310720 pixels and
							// intervals summing 500 ms give 1310720*5000/(500*1048576) = 12.5. All
							// other frames report 0.
							if (num12 >= frameLength)
							{
								TimeSpan timeSpan = DateTime.Now.Subtract(dateTime);
								double imageSpeed = 0.0;
								array[num] = (int)timeSpan.TotalMilliseconds;
								if (num < 4)
								{
									num++;
								}
								else
								{
									num = 0;
									imageSpeed = pixelCount * 1000.0 * 5.0 / ((array[0] + array[1] + array[2] + array[3] + array[4]) * 1024.0 * 1024.0);
								}
								dateTime = DateTime.Now;
								// Frames are decoded only while less than five frames' worth of
								// data waits on the link. Otherwise the frame is dropped to catch
								// up, and above thirty frames waiting, streaming stops.
								if (BytesToRead() < 5 * frameLength)
								{
									byte[] srcBytes = new byte[pixelCount];
									memoryStream.Position = 0L;
									memoryStream.Read(srcBytes, 0, pixelCount);
									MemoryStream memoryStream2 = Protocols.RawToBmp(srcBytes, ImageSize.Width, ImageSize.Height);
									memoryStream2.Position = 0L;
									// The trailer is checked against bytes 77, 83, 71. A match
									// with a 255 byte found at an index from 13 to 510 raises
									// BarCodeImage carrying the whole trailer. Anything else
									// raises a plain Image with the one-byte message 21.
									if (num12 == frameLength)
									{
										memoryStream.Position = (long)(ImageSize.Width * ImageSize.Height);
										byte[] array5 = new byte[trailerLength];
										memoryStream.Read(array5, 0, trailerLength);
										int num13 = 0;
										if (array5[0] != 77 || array5[1] != 83 || array5[2] != 71)
										{
											RaiseResponseArrivedEvent(ResponseType.Image, memoryStream2, new byte[]
											{
												21
											}, imageSpeed);
										}
										else
										{
											for (int j = 3; j < trailerLength; j++)
											{
												if (array5[j] == 255)
												{
													num13 = j;
													break;
												}
											}
											if (num13 >= 13 && num13 < 511)
											{
												RaiseResponseArrivedEvent(ResponseType.BarCodeImage, memoryStream2, array5, imageSpeed);
											}
											else
											{
												RaiseResponseArrivedEvent(ResponseType.Image, memoryStream2, new byte[]
												{
													21
												}, imageSpeed);
											}
										}
										// A last trailer byte other than 10 clears inSync, so the
										// next header is found by the resync scan instead of being
										// read directly.
										if (array5[trailerLength - 1] != 10 && inSync)
										{
											inSync = false;
											RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Data Error"));
										}
									}
									else if (memoryStream.Length > frameLength)
									{
										inSync = false;
										RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Data Out Error"));
									}
								}
								else if (BytesToRead() > frameLength * 30)
								{
									IsReceiving = false;
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Data volume exceeds processing capacity;may be other programs using a lot of CPU resources."));
									CameraStop();
								}
								// Each frame starts in a fresh stream, because the events raised
								// above may still hold the previous ones.
								memoryStream = new MemoryStream();
								awaitingHeader = true;
								num12 = 0;
								retriesLeft = 10;
							}
						}
						continue;
					}
					catch (InvalidOperationException)
					{
						// InvalidOperationException ends streaming at once, whereas socket errors
						// below are retried.
						IsReceiving = false;
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("InvalidOperationException"));
						CameraStop();
						break;
					}
					catch (SocketException)
					{
						// Reports each SocketException. The current pass is abandoned and the loop
						// polls again until the per-frame budget runs out.
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("SocketException"));
						if (retriesLeft-- > 0)
						{
							continue;
						}
						IsReceiving = false;
						CameraStop();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Tagged network receiver. Each unit starts with an 11-character header whose first three
		/// characters are RAW, MSG or END. RAW carries a 4+4 digit size, pixel bytes and a 512-byte
		/// trailer, raised as ResponseType.RAW. MSG carries a decimal length and a text payload,
		/// raised as Message. END stops streaming. The serial USB loop repeats this protocol.
		/// </summary>
		private void NewImageAutoReceiveThread(int timeout)
		{
			DateTime dateTime = DateTime.Now;
			int[] array = new int[5];
			int num = 0;
			MemoryStream memoryStream = new MemoryStream();
			MemoryStream memoryStream2 = new MemoryStream();
			byte[] array2 = new byte[0];
			byte[] array3 = new byte[0];
			bool inSync = true;
			int idlePolls = 0;
			int retriesLeft = 10;
			// Pixel count of the current RAW unit. num5 holds its width until the height has been
			// validated.
			int num4 = 0;
			bool awaitingHeader = true;
			string text = string.Empty;
			int num5 = 0;
			int unitLength = 0;
			while (IsReceiving)
			{
				if (BytesToRead() < 1)
				{
					Thread.Sleep(5);
					// Idle handling counts timeout polls of 5 ms each, then allows 10 further
					// polls before reporting a timeout. retriesLeft is shared with the socket retry
					// budget.
					if (idlePolls != timeout)
					{
						idlePolls++;
					}
					else if (retriesLeft-- <= 0)
					{
						IsReceiving = false;
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.ASCII.GetBytes("TimeOut"));
						CameraStop();
						break;
					}
				}
				else
				{
					idlePolls = 0;
					// Same marker scan as the older loop, but skipped bytes are not kept, a read
					// that does not return exactly one byte counts as a mismatch, and the scan
					// stops if IsReceiving has been cleared.
					if (!inSync)
					{
						byte[] array4 = new byte[]
						{
							byte.MaxValue,
							3,
							13,
							10
						};
						int num7 = 1;
						int num8 = 0;
						byte b = 0;
						while (num7 < 4)
						{
							byte[] array5 = new byte[1];
							if (Readbytes(array5, 0, 1, -1) != 1 || array5[0] != array4[num7] || b != array4[num7 - 1])
							{
								num7 = 1;
								if (!IsReceiving)
								{
									break;
								}
							}
							else
							{
								num7++;
							}
							b = array5[0];
							num8++;
							if (num8 > 2000000)
							{
								IsReceiving = false;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.ASCII.GetBytes("Image Data Error"));
								CameraStop();
								break;
							}
						}
						inSync = true;
						if (!IsReceiving)
						{
							continue;
						}
					}
					int num9 = BytesToRead();
					int num10;
					if (awaitingHeader)
					{
						if (num9 >= 11)
						{
							num10 = 11;
						}
						else
						{
							Thread.Sleep(2);
							continue;
						}
					}
					else
					{
						if (num9 <= 0)
						{
							continue;
						}
						// Each tag has its own buffer: RAW fills memoryStream and MSG fills
						// memoryStream2. END is measured against array3, which is empty after each
						// unit reset, so an END read takes the smaller of the buffered count and
						// its length, or 1 byte when the length is 0.
						string text2 = text;
						if (!(text2 == "RAW"))
						{
							if (!(text2 == "MSG"))
							{
								if (!(text2 == "END"))
								{
									// A tag that is none of the three means the header was never
									// valid, so sync is dropped before any payload is read.
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.ASCII.GetBytes("SartTag Error 1"));
									inSync = false;
									continue;
								}
								if (unitLength - array3.Length > num9)
								{
									num10 = num9;
								}
								else
								{
									num10 = ((unitLength - array3.Length > 0) ? (unitLength - array3.Length) : 1);
								}
							}
							else if (unitLength - (int)memoryStream2.Length > num9)
							{
								num10 = num9;
							}
							else
							{
								num10 = ((unitLength - (int)memoryStream2.Length > 0) ? (unitLength - (int)memoryStream2.Length) : 1);
							}
						}
						else if (unitLength - (int)memoryStream.Length > num9)
						{
							num10 = num9;
						}
						else
						{
							num10 = ((unitLength - (int)memoryStream.Length > 0) ? (unitLength - (int)memoryStream.Length) : 1);
						}
					}
					int num11;
					int height;
					try
					{
						byte[] array6 = new byte[num10];
						int num12 = Readbytes(array6, 0, array6.Length, -1);
						if (awaitingHeader && num12 == 11)
						{
							string text3 = Encoding.ASCII.GetString(array6);
							text = text3.Substring(0, 3);
							string text4 = text3.Substring(3);
							string text5 = text;
							if (text5 == "RAW")
							{
								// For RAW, the 8 characters are 4 digits of width and 4 of height,
								// each 1..2999. The expected length unitLength is the pixel count plus
								// 512 trailer bytes.
								if (!int.TryParse(text4.Substring(0, 4), out num11))
								{
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorX"));
									inSync = false;
								}
								else if (!(num11 > 0 && num11 < 3000))
								{
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorXL"));
									inSync = false;
								}
								else
								{
									num5 = num11;
									if (!int.TryParse(text4.Substring(4, 4), out num11))
									{
										RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorY"));
										inSync = false;
									}
									else if (!(num11 > 0 && num11 < 3000))
									{
										RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorYL"));
										inSync = false;
									}
									else
									{
										height = num11;
										ImageSize.Height = height;
										ImageSize.Width = num5;
										num4 = num5 * height;
										unitLength = num5 * height + 512;
										awaitingHeader = false;
									}
								}
							}
							else if (text5 == "MSG" || text5 == "END")
							{
								// Leading zeros are trimmed before parsing, so "00000042" gives
								// 42. An all-zero field trims to an empty string, which fails to
								// parse and drops sync.
								if (!int.TryParse(text4.TrimStart(new char[]
								{
									'0'
								}), out num11))
								{
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("msg length Error"));
									inSync = false;
								}
								else
								{
									unitLength = num11;
									awaitingHeader = false;
								}
							}
							else
							{
								unitLength = 0;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("SartTag Error 2"));
								inSync = false;
							}
							// A header read never consumes payload. The body is read on later
							// passes once awaitingHeader is false.
							continue;
						}
						// A zero-byte payload read is treated as a closed link, as in the older
						// loop.
						if (num12 == 0)
						{
							IsReceiving = false;
							RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("DisConnected"));
							CameraStop();
							break;
						}
						string text6 = text;
						if (text6 == "RAW")
						{
							memoryStream.Write(array6, 0, num12);
							int num13 = (int)memoryStream.Length;
							if (num13 >= 10000000)
							{
								IsReceiving = false;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Data Length > 10M"));
								CameraStop();
							}
							else
							{
								if (num13 < unitLength)
								{
									continue;
								}
								TimeSpan timeSpan = DateTime.Now.Subtract(dateTime);
								double imageSpeed = 0.0;
								array[num] = (int)timeSpan.TotalMilliseconds;
								if (num < 4)
								{
									num++;
								}
								else
								{
									num = 0;
									imageSpeed = (double)num4 * 1000.0 * 5.0 / ((array[0] + array[1] + array[2] + array[3] + array[4]) * 1024.0 * 1024.0);
								}
								dateTime = DateTime.Now;
								// Here decoding continues while fewer than ten units wait on the
								// link, and streaming stops above fifty.
								if (BytesToRead() < 10 * unitLength)
								{
									byte[] srcBytes = new byte[num4];
									memoryStream.Position = 0L;
									memoryStream.Read(srcBytes, 0, num4);
									MemoryStream memoryStream3 = Protocols.RawToBmp(srcBytes, ImageSize.Width, ImageSize.Height);
									memoryStream3.Position = 0L;
									if (num13 == unitLength)
									{
										memoryStream.Position = (long)(ImageSize.Width * ImageSize.Height);
										array2 = new byte[512];
										memoryStream.Read(array2, 0, array2.Length);
										// Unlike the older loop, the trailer is passed on as it is
										// with ResponseType.RAW, without checking its leading
										// bytes.
										RaiseResponseArrivedEvent(ResponseType.RAW, memoryStream3, array2, imageSpeed);
										if (array2[511] != 10 && inSync)
										{
											inSync = false;
											RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Data Error"));
										}
									}
									else if (memoryStream.Length > unitLength)
									{
										inSync = false;
										RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Data Out Error"));
									}
								}
								else if (BytesToRead() > unitLength * 50)
								{
									IsReceiving = false;
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Data volume exceeds processing capacity "));
									CameraStop();
								}
							}
						}
						else if (text6 == "MSG")
						{
							// Payload bytes collect until unitLength is reached, then are copied
							// to array3 and raised as Message. The text travels in the message
							// argument, and the stream argument is the empty RAW buffer.
							memoryStream2.Write(array6, 0, num12);
							if (memoryStream2.Length < unitLength)
							{
								continue;
							}
							if (unitLength == memoryStream2.Length)
							{
								memoryStream2.Seek(0L, SeekOrigin.Begin);
								array3 = new byte[unitLength];
								memoryStream2.Read(array3, 0, unitLength);
								RaiseResponseArrivedEvent(ResponseType.Message, memoryStream, array3);
							}
						}
						else if (text6 == "END")
						{
							// END ends the session on its first payload read. Any remaining
							// payload bytes are left for CameraStop's drain.
							IsReceiving = false;
							RaiseResponseArrivedEvent(ResponseType.END, memoryStream, array3);
							CameraStop();
						}
						else
						{
							RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("SartTag Error"));
							inSync = false;
						}
						// Every finished or rejected unit resets all buffers and waits for a new
						// header, so no unit's data carries into the next.
						memoryStream = new MemoryStream();
						memoryStream2 = new MemoryStream();
						array2 = new byte[0];
						array3 = new byte[0];
						awaitingHeader = true;
						retriesLeft = 10;
						continue;
					}
					catch (InvalidOperationException)
					{
						IsReceiving = false;
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("InvalidOperationException"));
						CameraStop();
						break;
					}
					catch (SocketException)
					{
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("SocketException"));
						if (retriesLeft-- > 0)
						{
							continue;
						}
						IsReceiving = false;
						CameraStop();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Identifies the device without loading the config table: an INFTYP Read gives the model
		/// name, then ReadSerialNumber sends a fixed request. Returns an empty string if INFTYP
		/// fails, in which case State stays Connecting, and the placeholder if the serial read
		/// fails.
		/// </summary>
		public string ReadDeviceSn()
		{
			State = ConnectionState.Connecting;
			ConnectParameters = new Connector(0, 0, StopBits.One, Parity.None, "0.0.0.0", "0.0.0.0");
			CommandResponse commandResponse = SendCommand("INFTYP", CommandTypes.Read);
			string sn = string.Empty;
			if (commandResponse.Result == 1)
			{
				Name = commandResponse.Value;
				State = ConnectionState.Connected;
				DeviceN = StrToEnum(Name);
				if (ReadSerialNumber(out sn) != 1)
				{
					sn = "无";
				}
			}
			return sn;
		}

		/// <summary>
		/// Serial variant of the tagged loop, used only in ConnectMode 2. It also treats a negative
		/// byte count as a lost USB link. Its marker scan reads with _serSystem.ReadByte after
		/// SetTimeOut(-1) and gives up after ten negative reads.
		/// </summary>
		private void UsbImageAutoReceiveThread(int timeout)
		{
			DateTime dateTime = DateTime.Now;
			int[] array = new int[5];
			int num = 0;
			MemoryStream memoryStream = new MemoryStream();
			MemoryStream memoryStream2 = new MemoryStream();
			byte[] array2 = new byte[0];
			byte[] array3 = new byte[0];
			bool inSync = true;
			int idlePolls = 0;
			int retriesLeft = 10;
			int num4 = 0;
			bool awaitingHeader = true;
			string text = string.Empty;
			int num5 = 0;
			int unitLength = 0;
			while (IsReceiving)
			{
				int num7 = BytesToRead();
				if (num7 < 1)
				{
					// On this transport a negative count is the signal that the link is gone, so
					// streaming stops instead of waiting.
					if (num7 < 0)
					{
						IsReceiving = false;
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("USB LOST,Pls Restart Device and Reconnect"));
						CameraStop();
						break;
					}
					Thread.Sleep(5);
					if (idlePolls != timeout)
					{
						idlePolls++;
					}
					else if (retriesLeft-- <= 0)
					{
						IsReceiving = false;
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.ASCII.GetBytes("TimeOut"));
						CameraStop();
						break;
					}
				}
				else
				{
					idlePolls = 0;
					if (!inSync)
					{
						MemoryStream memoryStream4 = new MemoryStream();
						byte[] array4 = new byte[]
						{
							byte.MaxValue,
							3,
							13,
							10
						};
						int num8 = 1;
						int num9 = 0;
						byte b = 0;
						int num10 = 0;
						_serSystem.SetTimeOut(-1);
						while (num8 < 4)
						{
							int num11 = _serSystem.ReadByte();
							if (num11 < 0)
							{
								// Failed reads are counted across the whole scan, not only in a
								// row; the tenth one ends streaming.
								num10++;
								if (num10 <= 9)
								{
									continue;
								}
								IsReceiving = false;
								CameraStop();
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream4, Encoding.ASCII.GetBytes("Image Data Error,Receive TimeOut"));
								break;
							}
							else
							{
								if (num11 == (int)array4[num8] && b == array4[num8 - 1])
								{
									num8++;
								}
								else
								{
									num8 = 1;
									if (!IsReceiving)
									{
										break;
									}
								}
								b = (byte)num11;
								num9++;
								memoryStream4.WriteByte(b);
								if (num9 > 2000000)
								{
									IsReceiving = false;
									CameraStop();
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream4, Encoding.ASCII.GetBytes("Image Data Error,Up To 2 000 000"));
									break;
								}
							}
						}
						// Unlike the network loop, an aborted scan leaves the receive loop at once
						// instead of going on to read a header.
						if (!IsReceiving)
						{
							break;
						}
						inSync = true;
					}
					num7 = BytesToRead();
					int num12;
					if (awaitingHeader)
					{
						if (num7 >= 11)
						{
							num12 = 11;
						}
						else
						{
							if (num7 < 0)
							{
								IsReceiving = false;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("USB LOST"));
								CameraStop();
								return;
							}
							Thread.Sleep(2);
							continue;
						}
					}
					else
					{
						if (num7 <= 0)
						{
							if (num7 >= 0)
							{
								continue;
							}
							IsReceiving = false;
							RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("USB LOST"));
							CameraStop();
							return;
						}
						else
						{
							string text2 = text;
							if (!(text2 == "RAW"))
							{
								if (!(text2 == "MSG"))
								{
									if (!(text2 == "END"))
									{
										RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.ASCII.GetBytes("SartTag Error 1"));
										inSync = false;
										continue;
									}
									if (unitLength - array3.Length > num7)
									{
										num12 = num7;
									}
									else
									{
										num12 = ((unitLength - array3.Length > 0) ? (unitLength - array3.Length) : 1);
									}
								}
								else if (unitLength - (int)memoryStream2.Length > num7)
								{
									num12 = num7;
								}
								else
								{
									num12 = ((unitLength - (int)memoryStream2.Length > 0) ? (unitLength - (int)memoryStream2.Length) : 1);
								}
							}
							else if (unitLength - (int)memoryStream.Length > num7)
							{
								num12 = num7;
							}
							else
							{
								num12 = ((unitLength - (int)memoryStream.Length > 0) ? (unitLength - (int)memoryStream.Length) : 1);
							}
						}
					}
					int num13;
					int height;
					try
					{
						byte[] array5 = new byte[num12];
						int num14 = Readbytes(array5, 0, array5.Length, -1);
						if (awaitingHeader && num14 == 11)
						{
							string text3 = Encoding.ASCII.GetString(array5);
							text = text3.Substring(0, 3);
							string text4 = text3.Substring(3);
							string text5 = text;
							if (text5 == "RAW")
							{
								if (!int.TryParse(text4.Substring(0, 4), out num13))
								{
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorX"));
									inSync = false;
								}
								else if (!(num13 > 0 && num13 < 3000))
								{
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorXL"));
									inSync = false;
								}
								else
								{
									num5 = num13;
									if (!int.TryParse(text4.Substring(4, 4), out num13))
									{
										RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorY"));
										inSync = false;
									}
									else if (!(num13 > 0 && num13 < 3000))
									{
										RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Format ErrorYL"));
										inSync = false;
									}
									else
									{
										height = num13;
										ImageSize.Height = height;
										ImageSize.Width = num5;
										num4 = num5 * height;
										unitLength = num5 * height + 512;
										awaitingHeader = false;
									}
								}
							}
							else if (text5 == "MSG" || text5 == "END")
							{
								if (!int.TryParse(text4.TrimStart(new char[]
								{
									'0'
								}), out num13))
								{
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("msg length Error"));
									inSync = false;
								}
								else
								{
									unitLength = num13;
									awaitingHeader = false;
								}
							}
							else
							{
								unitLength = 0;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("SartTag Error 2"));
								inSync = false;
							}
							continue;
						}
						if (num14 == 0)
						{
							IsReceiving = false;
							RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("DisConnected"));
							CameraStop();
							break;
						}
						string text6 = text;
						if (text6 == "RAW")
						{
							memoryStream.Write(array5, 0, num14);
							int num15 = (int)memoryStream.Length;
							if (num15 >= 10000000)
							{
								IsReceiving = false;
								RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Data Length > 10M"));
								CameraStop();
							}
							else
							{
								if (num15 < unitLength)
								{
									continue;
								}
								TimeSpan timeSpan = DateTime.Now.Subtract(dateTime);
								double imageSpeed = 0.0;
								array[num] = (int)timeSpan.TotalMilliseconds;
								if (num < 4)
								{
									num++;
								}
								else
								{
									num = 0;
									imageSpeed = (double)num4 * 1000.0 * 5.0 / ((array[0] + array[1] + array[2] + array[3] + array[4]) * 1024.0 * 1024.0);
								}
								dateTime = DateTime.Now;
								if (BytesToRead() < 10 * unitLength)
								{
									byte[] srcBytes = new byte[num4];
									memoryStream.Position = 0L;
									memoryStream.Read(srcBytes, 0, num4);
									MemoryStream memoryStream5 = Protocols.RawToBmp(srcBytes, ImageSize.Width, ImageSize.Height);
									memoryStream5.Position = 0L;
									if (num15 == unitLength)
									{
										memoryStream.Position = (long)(ImageSize.Width * ImageSize.Height);
										array2 = new byte[512];
										memoryStream.Read(array2, 0, array2.Length);
										RaiseResponseArrivedEvent(ResponseType.RAW, memoryStream5, array2, imageSpeed);
										if (array2[511] != 10 && inSync)
										{
											inSync = false;
											RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Data Error"));
										}
									}
									else if (memoryStream.Length > unitLength)
									{
										inSync = false;
										RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Image Data Out Error"));
									}
								}
								else if (BytesToRead() > unitLength * 50)
								{
									IsReceiving = false;
									RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("Data volume exceeds processing capacity "));
									CameraStop();
								}
							}
						}
						else if (text6 == "MSG")
						{
							memoryStream2.Write(array5, 0, num14);
							if (memoryStream2.Length < unitLength)
							{
								continue;
							}
							if (unitLength == memoryStream2.Length)
							{
								memoryStream2.Seek(0L, SeekOrigin.Begin);
								array3 = new byte[unitLength];
								memoryStream2.Read(array3, 0, unitLength);
								RaiseResponseArrivedEvent(ResponseType.Message, memoryStream, array3);
							}
						}
						else if (text6 == "END")
						{
							IsReceiving = false;
							RaiseResponseArrivedEvent(ResponseType.END, memoryStream, array3);
							CameraStop();
						}
						else
						{
							RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("SartTag Error"));
							inSync = false;
						}
						memoryStream = new MemoryStream();
						memoryStream2 = new MemoryStream();
						array2 = new byte[0];
						array3 = new byte[0];
						awaitingHeader = true;
						retriesLeft = 10;
						continue;
					}
					catch (InvalidOperationException)
					{
						IsReceiving = false;
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("InvalidOperationException"));
						CameraStop();
						break;
					}
					catch (SocketException)
					{
						RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes("SocketException"));
						if (retriesLeft-- > 0)
						{
							continue;
						}
						IsReceiving = false;
						CameraStop();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Auto sends AFSON and waits up to timeout for the reply. On any failure it sends AFSOFF,
		/// which AutoFocusStop does only while connected and not receiving.
		/// </summary>
		public bool AutoFocusStart(int timeout, out string infoStr)
		{
			bool flag = Auto("AFSON", timeout, out infoStr);
			if (!flag)
			{
				AutoFocusStop();
			}
			return flag;
		}

		public void AutoFocusStop()
		{
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				SendCommandOnly("AFSOFF", "", CommandTypes.Control);
			}
		}

		/// <summary>
		/// Same pattern as AutoFocusStart with AUTON and AUTOFF. The info text from the reply is
		/// discarded.
		/// </summary>
		public bool AutoSetPara(int timeout)
		{
			string str;
			bool flag = Auto("AUTON", timeout, out str);
			if (!flag)
			{
				AutoSetParaStop();
			}
			return flag;
		}

		public void AutoSetParaStop()
		{
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				SendCommandOnly("AUTOFF", "", CommandTypes.Control);
			}
		}

		/// <summary>
		/// Sends m_TON as plain text, without CreateCmd framing and without reading a reply.
		/// </summary>
		public void SendTriggerON()
		{
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				Sendbytes(m_TON);
			}
		}

		public void SendTriggerOFF()
		{
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				Sendbytes(m_TOFF);
			}
		}

		/// <summary>
		/// The device has to accept ROM (a positive send) before FileTran streams the file.
		/// FileTran sets IsReceiving for the whole transfer so no other command can interleave, and
		/// reports progress through ProcessIncreased.
		/// </summary>
		public bool FirmwareUpdate(string path, ref string info)
		{
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				if (SendCommandOnly("ROM", "", CommandTypes.Download) <= 0)
				{
					return false;
				}
				return FileTran(path, ref info);
			}
			return false;
		}

		public bool UpdateConfig()
		{
			// && binds tighter than ||, so with a loaded table the reload is skipped within 2000
			// ms in mode 0 and within 200 ms in any mode. For example, a mode-1 call 500 ms after
			// a load reloads, and a mode-0 call 500 ms after a load does not.
			if (ConfigParameters.MTable != null && ConfigParameters.MTable.Columns.Count > 0 && (ConnectMode == 0 && DateTime.Now.Subtract(lastConfigUpdateTime).TotalMilliseconds < 2000.0 || DateTime.Now.Subtract(lastConfigUpdateTime).TotalMilliseconds < 200.0))
			{
				return true;
			}
			// The table is cleared before SFL is sent, so a failed query cannot leave the previous
			// table in use.
			ConfigParameters = new ConfigFile(new DataTable(), new List<string>(), new Dictionary<int, string>());
			CommandResponse commandResponse = SendCommand("SFL", CommandTypes.Get);
			if (commandResponse.Result > 0)
			{
				// A State means the SFL reply came as a length-framed (0x82/0x83) answer, the older
				// firmware's format, which this SDK does not parse; the current one is plain.
				if (!string.IsNullOrEmpty(commandResponse.State))
				{
					m_Message = "Rom version too old.suggest use solrevo:version <= V2.4.5";
					return false;
				}
				ConfigFile(commandResponse.Value);
			}
			else
			{
				m_Message = m_Message + "\nRead Config File Fail,Result=" + commandResponse.Result.ToString() + "\n" + commandResponse.Value;
				return false;
			}
			if (ConfigParameters.MTable.Rows.Count > 0)
			{
				DataTable mTable = ConfigParameters.MTable;
				try
				{
					Name = CommonUtils.GetTableResult(mTable, "INFTYP", "Value");
					DeviceN = StrToEnum(Name);
					ShowName = CommonUtils.GetTableResult(mTable, "INFNAM", "Value");
					_SLV = CommonUtils.GetTableResult(mTable, "INFSLV", "Value");
					// HV models keep their current trigger strings. Other models take INSTRI and
					// INSUTR, or EDTTRI and EDTUTR when INSTRI is empty. The first two characters
					// of the stored value are dropped before CommonUtils.HexToStr, and a value
					// shorter than two characters throws into the catch below.
					switch (DeviceN)
					{
					case DeviceNames.FV200_HV:
					case DeviceNames.FV400_HV:
					case DeviceNames.FV300_HV:
						break;
					default:
						if (string.IsNullOrEmpty(CommonUtils.GetTableResult(mTable, "INSTRI", "Value")))
						{
							m_TON = CommonUtils.HexToStr(CommonUtils.GetTableResult(mTable, "EDTTRI", "Value").Substring(2));
							m_TOFF = CommonUtils.HexToStr(CommonUtils.GetTableResult(mTable, "EDTUTR", "Value").Substring(2));
						}
						else
						{
							m_TON = CommonUtils.HexToStr(CommonUtils.GetTableResult(mTable, "INSTRI", "Value").Substring(2));
							m_TOFF = CommonUtils.HexToStr(CommonUtils.GetTableResult(mTable, "INSUTR", "Value").Substring(2));
						}
						break;
					}
					// DECWDE is preferred and OPTWDE is the fallback. "1" takes the window from
					// the table, "0" selects the model's full size, and any other value makes the
					// update fail without setting the timestamp.
					string windowMode = string.Empty;
					if (string.IsNullOrEmpty(CommonUtils.GetTableResult(mTable, "DECWDE", "Value")))
					{
						windowMode = CommonUtils.GetTableResult(mTable, "OPTWDE", "Value");
					}
					else
					{
						windowMode = CommonUtils.GetTableResult(mTable, "DECWDE", "Value");
					}
					if (windowMode == "1")
					{
						string top = string.Empty;
						string bottom = string.Empty;
						string left = string.Empty;
						string right = string.Empty;
						// Window bounds are taken from the first source present: DECWHL with
						// DECWVL, then OPTWHL with OPTWVL, then the four single keys. Each packed
						// value holds two 4-digit numbers, such as "00001279" for left 0 and right
						// 1279.
						if (string.IsNullOrEmpty(CommonUtils.GetTableResult(mTable, "DECWHL", "Value")))
						{
							if (string.IsNullOrEmpty(CommonUtils.GetTableResult(mTable, "OPTWHL", "Value")))
							{
								top = CommonUtils.GetTableResult(mTable, "DECWDT", "Value");
								bottom = CommonUtils.GetTableResult(mTable, "DECWDB", "Value");
								left = CommonUtils.GetTableResult(mTable, "DECWDL", "Value");
								right = CommonUtils.GetTableResult(mTable, "DECWDR", "Value");
							}
							else
							{
								string horizontal = CommonUtils.GetTableResult(mTable, "OPTWHL", "Value");
								left = horizontal.Substring(0, 4);
								right = horizontal.Substring(4, 4);
								string vertical = CommonUtils.GetTableResult(mTable, "OPTWVL", "Value");
								top = vertical.Substring(0, 4);
								bottom = vertical.Substring(4, 4);
							}
						}
						else
						{
							string horizontal = CommonUtils.GetTableResult(mTable, "DECWHL", "Value");
							left = horizontal.Substring(0, 4);
							right = horizontal.Substring(4, 4);
							string vertical = CommonUtils.GetTableResult(mTable, "DECWVL", "Value");
							top = vertical.Substring(0, 4);
							bottom = vertical.Substring(4, 4);
						}
						// Bounds are inclusive and the size is rounded down to a multiple of 8.
						// Left 0 and right 1279 give 1280; left 10 and right 1000 give 991,
						// rounded to 984.
						int width = (int.Parse(right) - int.Parse(left) + 1) / 8 * 8;
						int height = (int.Parse(bottom) - int.Parse(top) + 1) / 8 * 8;
						ImageSize = new Size(width, height);
					}
					else
					{
						if (!(windowMode == "0"))
						{
							return false;
						}
						switch (DeviceN)
						{
						case DeviceNames.FV500:
							ImageSize = new Size(2592, 2048);
							break;
						case DeviceNames.FV400:
							ImageSize = new Size(1600, 1200);
							break;
						case DeviceNames.FV300:
							ImageSize = new Size(1280, 1024);
							break;
						case DeviceNames.FV200:
							ImageSize = new Size(1920, 1080);
							break;
						case DeviceNames.FV100:
							ImageSize = new Size(1280, 960);
							break;
						case DeviceNames.FV50:
						case DeviceNames.FV30:
							ImageSize = new Size(1024, 800);
							break;
						default:
							ImageSize = new Size(844, 640);
							break;
						}
					}
					// Order matters. TRAD&S reads the parity already stored, so TRAPAR comes first;
					// with parity None both force 8 data bits and 1 stop bit.
					ParameterParse("TRABAD", CommonUtils.GetTableResult(mTable, "TRABAD", "Value"));
					ParameterParse("TRAPAR", CommonUtils.GetTableResult(mTable, "TRAPAR", "Value"));
					ParameterParse("TRAD&S", CommonUtils.GetTableResult(mTable, "TRAD&S", "Value"));
					// IP and mask are stored here as the table's text. A later TRAIPA or TRAMSK
					// write is decoded byte by byte in ParameterParse instead.
					ConnectParameters.IP = CommonUtils.GetTableResult(mTable, "TRAIPA", "Value");
					ConnectParameters.Mask = CommonUtils.GetTableResult(mTable, "TRAMSK", "Value");
				}
				catch (Exception ex)
				{
					m_Message = m_Message + "\nUpdate Config File Fail. " + ex.Message;
					return false;
				}
			}
			else
			{
				// No table was parsed (ConfigFile adds the parse error to m_Message).
				return false;
			}
			// Set only after a full successful parse, so a failed or partial load is retried on
			// the next call.
			lastConfigUpdateTime = DateTime.Now;
			return true;
		}

		/// <summary>
		/// Sends the read to the active transport; -2 when there is none.
		/// </summary>
		private int Readbytes(byte[] data, int offset, int count, int timeout)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				result = _serSystem.Readbytes(data, offset, count, timeout);
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.Readbytes(data, offset, count, timeout);
				break;
			default:
				result = -2;
				break;
			}
			return result;
		}

		public int Sendbytes(string str)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				result = _serSystem.Sendbytes(str);
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.Sendbytes(str);
				break;
			default:
				result = -2;
				break;
			}
			return result;
		}

		public int Sendbytes(byte[] data)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				result = _serSystem.Sendbytes(data);
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.Sendbytes(data);
				break;
			default:
				result = -2;
				break;
			}
			return result;
		}

		private int LanSendbytes(byte[] data)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.Sendbytes(data);
				break;
			default:
				result = -2;
				break;
			}
			return result;
		}

		/// <summary>
		/// Returns 0 when there is no transport, so the receiver loops see an idle link rather than
		/// an error.
		/// </summary>
		private int BytesToRead()
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				result = _serSystem.BytesToRead();
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.BytesToRead();
				break;
			default:
				result = 0;
				break;
			}
			return result;
		}

		/// <summary>
		/// Chooses the reply framing from CommendT. Serial Get replies use GReadBytes, and other
		/// serial replies are read up to a carriage return. Network Get replies use GReadbytes with
		/// no timeout argument, while Menu and other types use Readbytes with one. For HV models a
		/// Menu reply is followed by CheckConnect.
		/// </summary>
		public int Receive(out string answerstr, int timeout)
		{
			answerstr = "";
			int result;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				if (CommendT == CommandTypes.Get)
				{
					result = _serSystem.GReadBytes(out answerstr, timeout);
				}
				else
				{
					result = _serSystem.ReadBytes(out answerstr, timeout, "\r");
				}
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
			{
				CommandTypes commendT = CommendT;
				if (commendT != CommandTypes.Menu)
				{
					if (commendT != CommandTypes.Get)
					{
						result = _lanSystem.Readbytes(out answerstr, timeout);
					}
					else
					{
						result = _lanSystem.GReadbytes(out answerstr);
					}
				}
				else
				{
					result = _lanSystem.Readbytes(out answerstr, timeout);
					switch (DeviceN)
					{
					case DeviceNames.FV200_HV:
					case DeviceNames.FV400_HV:
					case DeviceNames.FV300_HV:
						_lanSystem.CheckConnect();
						break;
					}
				}
				break;
			}
			default:
				result = -1;
				break;
			}
			return result;
		}

		/// <summary>
		/// Reads into the caller's stream until one of the end tags is seen. HV models over the
		/// network then call CheckConnect, as the Menu path above does.
		/// </summary>
		private int Receive(string[] endTags, ref MemoryStream stream)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				result = _serSystem.ReadBytes(endTags, ref stream);
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.Readbytes(endTags, ref stream);
				switch (DeviceN)
				{
				case DeviceNames.FV200_HV:
				case DeviceNames.FV400_HV:
				case DeviceNames.FV300_HV:
					_lanSystem.CheckConnect();
					break;
				}
				break;
			default:
				result = -1;
				break;
			}
			return result;
		}

		/// <summary>
		/// Fixed-length read, network only; serial links get -2.
		/// </summary>
		private int ImageReceive(int length, int width, int height, ref MemoryStream imagestream)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.ImageRead(length, width, height, ref imagestream);
				break;
			default:
				result = -2;
				break;
			}
			return result;
		}

		/// <summary>
		/// The transport reports the width and height it read through the ref arguments, which the
		/// callers copy into ImageSize.
		/// </summary>
		private int ImageReceive(ref int width, ref int height, ref MemoryStream imagestream)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				result = _serSystem.ImageRead(ref width, ref height, ref imagestream);
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.ImageRead(ref width, ref height, ref imagestream);
				break;
			default:
				result = -2;
				break;
			}
			return result;
		}

		/// <summary>
		/// Single-buffer failed-image read, network only.
		/// </summary>
		private int FalImageReceive(ref int count, ref int width, ref int height, ref MemoryStream imagestream)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.FalImageRead(ref count, ref width, ref height, ref imagestream);
				break;
			default:
				result = -2;
				break;
			}
			return result;
		}

		/// <summary>
		/// List-based failed-image read, available on both transports, used for FV30 and for tables
		/// that have AUTCRT set.
		/// </summary>
		private int MultiParaLibFalImageReceive(ref int count, ref List<FailImage> failimagelist)
		{
			int result;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				result = _serSystem.MultiParaLibFalImageRead(ref count, ref failimagelist);
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.MultiParaLibFalImageRead(ref count, ref failimagelist);
				break;
			default:
				result = -2;
				break;
			}
			return result;
		}

		/// <summary>
		/// Only serial links are reconfigured; on network links the new ConnectParameters are
		/// cached but not applied.
		/// </summary>
		private void ChangeComPara(string cmdstr, Connector connectParameters)
		{
			if (ConnectT == ConnectType.SerialPort)
			{
				_serSystem.ChangeComPara(cmdstr, connectParameters);
			}
		}

		/// <summary>
		/// IsReceiving blocks other commands during the transfer and is cleared once the transport
		/// call returns. With no transport the result stays false.
		/// </summary>
		private bool FileTran(string path, ref string info)
		{
			IsReceiving = true;
			bool result = false;
			switch (ConnectT)
			{
			case ConnectType.SerialPort:
				result = _serSystem.FileTran(path, this.ProcessIncreased, ref info);
				break;
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.FileTran(path, this.ProcessIncreased, ref info);
				break;
			}
			IsReceiving = false;
			return result;
		}

		/// <summary>
		/// Only network transports support file download; serial keeps the initial -2.
		/// </summary>
		private int FileDownload(string path, string filename)
		{
			int result = -2;
			switch (ConnectT)
			{
			case ConnectType.TcpSocket:
			case ConnectType.Tcpclient:
				result = _lanSystem.FileDownload(path, filename);
				break;
			}
			return result;
		}

		/// <summary>
		/// Sets CommendT as a side effect, so the Receive that follows uses this command's framing.
		/// </summary>
		private int SendCommandOnly(string cmdStr, string cmdval, CommandTypes type)
		{
			CommendT = type;
			return Sendbytes(Protocols.CreateCmd(Convert.ToByte(DeviceAddress), cmdStr, cmdval, type));
		}

		/// <summary>
		/// Two-step exchange: send the command and expect a reply starting with char 6 and ending
		/// with '\r', then send cmdval unframed and return the second reply. Any other first reply
		/// gives -2.
		/// </summary>
		[Obsolete("no down command", false)]
		private CommandResponse SendDCommand(string cmdStr, string cmdval, int time)
		{
			int num = SendCommandOnly(cmdStr, cmdval, CommandTypes.Download);
			DateTime now = DateTime.Now;
			if (num > 0)
			{
				string text;
				num = Receive(out text, time);
				if (num > 0 && text.StartsWith("\u0006") && text.EndsWith("\r"))
				{
					num = Sendbytes(cmdval);
					if (num > 0)
					{
						string answerstr;
						num = Receive(out answerstr, time);
						return new CommandResponse(num, answerstr, DateTime.Now.Subtract(now));
					}
					return new CommandResponse(-2, DateTime.Now.Subtract(now));
				}
				return new CommandResponse(-2, DateTime.Now.Subtract(now));
			}
			return new CommandResponse(num, DateTime.Now.Subtract(now));
		}

		private CommandResponse SendGCommand(string cmdStr, string cmdval, int time)
		{
			int num = SendCommandOnly(cmdStr, cmdval, CommandTypes.Get);
			DateTime now = DateTime.Now;
			if (num > 0)
			{
				string text;
				num = Receive(out text, time);
				if ("SFL" == cmdStr)
				{
					if (num > 127)
					{
						string b = text.Substring(1, 1);
						if (b == "\u0082" || b == "\u0083")
						{
							return new CommandResponse(num, text, DateTime.Now.Subtract(now));
						}
					}
					return new CommandResponse("G", num, text, DateTime.Now.Subtract(now));
				}
				return new CommandResponse(num, text, DateTime.Now.Subtract(now));
			}
			return new CommandResponse(num, DateTime.Now.Subtract(now));
		}

		/// <summary>
		/// Builds cmdval as tag, two-digit uppercase hex length, then value for each entry, in the
		/// dictionary's enumeration order. For example, {"ABCDEF": "12345"} becomes "DEF0512345".
		/// One bad entry aborts with -2 before anything is sent.
		/// </summary>
		private CommandResponse SendTCommand(string cmdStr, Dictionary<string, string> valueT, int time)
		{
			string cmdval = "";
			DateTime now = DateTime.Now;
			foreach (string key in valueT.Keys)
			{
				string tag;
				// Six-character keys keep their last three characters, three-character keys are
				// used whole, and any other length is rejected.
				if (key.Length == 6)
				{
					tag = key.Substring(3);
				}
				else
				{
					if (key.Length != 3)
					{
						return new CommandResponse(-2, DateTime.Now.Subtract(now));
					}
					tag = key;
				}
				// Values must be 1 to 20 characters long, so the hex length runs from "01" to
				// "14".
				if (valueT[key].Length > 0 && valueT[key].Length < 21)
				{
					cmdval = cmdval + tag + valueT[key].Length.ToString("x2").ToUpper() + valueT[key];
				}
				else
				{
					return new CommandResponse(-2, DateTime.Now.Subtract(now));
				}
			}
			int num = SendCommandOnly(cmdStr, cmdval, CommandTypes.T);
			if (num > 0)
			{
				string answerstr;
				num = Receive(out answerstr, time);
				return new CommandResponse(num, answerstr, DateTime.Now.Subtract(now));
			}
			return new CommandResponse(num, DateTime.Now.Subtract(now));
		}

		/// <summary>
		/// FS39, FS56 and FS36N use one set of end tags and every other model uses the other. The
		/// transport's tag-terminated read stops on the tags it is given.
		/// </summary>
		private int ImageReceive(DeviceNames name, ref MemoryStream stream)
		{
			string[] endTags;
			if (name == DeviceNames.FS39 || name == DeviceNames.FS56 || name == DeviceNames.FS36N)
			{
				endTags = new string[]
				{
					"P0P\u0006.",
					"P0P\u0015.",
					"P0P\u0006."
				};
			}
			else
			{
				endTags = new string[]
				{
					"\u0003\u0004\r",
					"ÿÙ\u0003",
					"\u0003\u0004\r"
				};
			}
			return Receive(endTags, ref stream);
		}

		/// <summary>
		/// Tests prefixes in order, so the order decides overlaps. "FV300" maps to FV300 and "FV30"
		/// to FV30. A five-character FV5 name ending in E maps to FV50 and trims Name, so "FV50E"
		/// becomes "FV50". ECS is tested before EC. Any name that matches nothing becomes FS36N.
		/// </summary>
		private DeviceNames StrToEnum(string str)
		{
			this.isSimple = false;
			if (str.StartsWith("FS39"))
			{
				return DeviceNames.FS39;
			}
			if (str.StartsWith("FS56"))
			{
				return DeviceNames.FS56;
			}
            if (str.StartsWith("FS76"))
            {
                return DeviceNames.FS76;
            }
			if (str.StartsWith("FV1"))
			{
				return DeviceNames.FV100;
			}
			if (str.StartsWith("FV2") && (str.Length == 5 || str.Length == 6))
			{
				return DeviceNames.FV200;
			}
			if (str.StartsWith("FV3") && str.Length == 5)
			{
				return DeviceNames.FV300;
			}
			if (str.StartsWith("FV3") && str.Length == 4)
			{
				return DeviceNames.FV30;
			}
			if (str.StartsWith("FV4"))
			{
				return DeviceNames.FV400;
			}
			if (str.StartsWith("FV5") && str.Length == 4)
			{
				return DeviceNames.FV50;
			}
			// Four-character FV5 names were handled above; five-character ones are FV500 unless
			// they end in E.
			if (str.StartsWith("FV5") && str.Length == 5)
			{
				if (str.EndsWith("E"))
				{
					Name = str.Substring(0, 4);
					return DeviceNames.FV50;
				}
				return DeviceNames.FV500;
			}
			else
			{
				// ECS names cost an extra INFFMW Read: a value ending in "B" selects Control_O,
				// anything else Control.
				if (str.StartsWith("ECS"))
				{
					if (!this.SendCommand("INFFMW", CommandTypes.Read).Value.EndsWith("B"))
					{
						return DeviceNames.Control;
					}
					return DeviceNames.Control_O;
				}
				else
				{
					if (str.StartsWith("EC"))
					{
						return DeviceNames.Control_S;
					}
					// HS32 names longer than five characters are treated as FV30.
					if (str.StartsWith("HS32") && str.Length > 5)
					{
						str.StartsWith("HS3265");
						return DeviceNames.FV30;
					}
					return DeviceNames.FS36N;
				}
			}
		}

		/// <summary>
		/// Sends a fixed pre-framed request without CreateCmd. Receive then frames the reply by
		/// whatever CommendT was left, which is Read when called from ReadDeviceSn. Returns the
		/// send count on success, -1 when no reply arrives and 0 for a reply that does not start
		/// with byte 6.
		/// </summary>
		private int ReadSerialNumber(out string sn)
		{
			byte[] data = new byte[]
			{
				2,
				71,
				13,
				83,
				78,
				72,
				3
			};
			sn = string.Empty;
			int num = Sendbytes(data);
			if (num > 0)
			{
				// FV50 and FV30 on a network link wait 200 ms before reading the reply.
				if (DeviceN == DeviceNames.FV50 || DeviceN == DeviceNames.FV30)
				{
					if (ConnectT != ConnectType.SerialPort)
					{
						Thread.Sleep(200);
					}
				}
				string answerstr;
				int num2 = Receive(out answerstr, DefaultTimeOut);
				if (num2 <= 0)
				{
					num = -1;
				}
				else
				{
					// The serial number is the reply without its first and last bytes, so a
					// 10-byte reply gives 8 characters. A reply of 3 bytes or fewer is rejected.
					byte[] array = CommonUtils.Getbytes(answerstr);
					if (array[0] != 6 || num2 <= 3)
					{
						num = 0;
					}
					else
					{
						sn = Encoding.ASCII.GetString(array, 1, num2 - 2);
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Any send result of 0 or more counts as success here. On a positive read, the transport's
		/// width and height become ImageSize. Any exception becomes -1.
		/// </summary>
		private ImageResponse FvGetLastImage(byte[] cmd)
		{
			MemoryStream stream = new MemoryStream();
			int width = 0;
			int height = 0;
			DateTime now = DateTime.Now;
			ImageResponse imageResponse;
			try
			{
				int num = Sendbytes(cmd);
				if (num >= 0)
				{
					num = ImageReceive(ref width, ref height, ref stream);
					if (num > 0)
					{
						ImageSize.Width = width;
						ImageSize.Height = height;
						TimeSpan sendTime = DateTime.Now.Subtract(now);
						imageResponse = new ImageResponse(num, stream, sendTime, width, height);
					}
					else
					{
						TimeSpan sendTime = DateTime.Now.Subtract(now);
						imageResponse = new ImageResponse(num, sendTime);
					}
				}
				else
				{
					TimeSpan sendTime = DateTime.Now.Subtract(now);
					imageResponse = new ImageResponse(num, sendTime);
				}
			}
			catch
			{
				TimeSpan sendTime = DateTime.Now.Subtract(now);
				imageResponse = new ImageResponse(-1, sendTime);
			}
			return imageResponse;
		}

		/// <summary>
		/// 1920000 equals the 1600x1200 FV400 full size and 1310720 equals 1280x1024. The stream is
		/// returned whatever the read result, with the caller's width and height rather than
		/// measured ones.
		/// </summary>
		private ImageResponse FvGetLastImage(int width, int height)
		{
			int num;
			if (DeviceN == DeviceNames.FV400)
			{
				num = 1920000;
			}
			else
			{
				num = 1310720;
			}
			byte[] cmd = new byte[]
			{
				2,
				71,
				13,
				76,
				73,
				77,
				3
			};
			MemoryStream stream = new MemoryStream();
			int num2;
			DateTime now = DateTime.Now;
			TimeSpan sendTime;
			try
			{
				num2 = LanSendbytes(cmd);
				if (num2 >= 0)
				{
					num2 = ImageReceive(num, width, height, ref stream);
				}
				else
				{
					sendTime = DateTime.Now.Subtract(now);
					return new ImageResponse(num2, sendTime);
				}
			}
			catch
			{
				sendTime = DateTime.Now.Subtract(now);
				return new ImageResponse(-1, sendTime);
			}
			sendTime = DateTime.Now.Subtract(now);
			return new ImageResponse(num2, stream, sendTime, width, height);
		}

		/// <summary>
		/// Zero counts as success for both readers. The single-buffer reader also updates
		/// ImageSize, while the list reader returns the count and the FailImage list.
		/// </summary>
		private ImageResponse FvGetLastFalImages()
		{
			MemoryStream stream = new MemoryStream();
			List<FailImage> failimagelist = new List<FailImage>();
			byte[] cmd = new byte[]
			{
				2,
				71,
				13,
				70,
				65,
				76,
				3
			};
			int num;
			int width = 0;
			int height = 0;
			int count = 0;
			DateTime now = DateTime.Now;
			ImageResponse imageResponse;
			try
			{
				num = Sendbytes(cmd);
				if (num > 0)
				{
					// Uses the single-buffer reader unless the model is FV30 or the table has a
					// non-empty AUTCRT value.
					if (DeviceN != DeviceNames.FV30 && string.IsNullOrEmpty(CommonUtils.GetTableResult(ConfigParameters.MTable, "AUTCRT", "Value")))
					{
						num = FalImageReceive(ref count, ref width, ref height, ref stream);
						if (num >= 0)
						{
							ImageSize.Width = width;
							ImageSize.Height = height;
							TimeSpan sendTime = DateTime.Now.Subtract(now);
							imageResponse = new ImageResponse(num, stream, sendTime, count, width, height);
						}
						else
						{
							TimeSpan sendTime = DateTime.Now.Subtract(now);
							imageResponse = new ImageResponse(num, sendTime);
						}
					}
					else
					{
						num = MultiParaLibFalImageReceive(ref count, ref failimagelist);
						if (num >= 0)
						{
							TimeSpan sendTime = DateTime.Now.Subtract(now);
							imageResponse = new ImageResponse(num, sendTime, count, failimagelist);
						}
						else
						{
							TimeSpan sendTime = DateTime.Now.Subtract(now);
							imageResponse = new ImageResponse(num, sendTime);
						}
					}
				}
				else
				{
					TimeSpan sendTime = DateTime.Now.Subtract(now);
					imageResponse = new ImageResponse(num, sendTime);
				}
			}
			catch (Exception)
			{
				TimeSpan sendTime = DateTime.Now.Subtract(now);
				imageResponse = new ImageResponse(-1, sendTime);
			}
			return imageResponse;
		}

		/// <summary>
		/// Called only after a write the device acknowledged. Communication and window keys re-run
		/// ParameterParse, then pass ConnectParameters to ChangeComPara, which affects serial links
		/// only.
		/// </summary>
		private void Update(string cmdStr, string cmdval)
		{
			switch (cmdStr)
			{
			case "TRABAD":
			case "TRAD&S":
			case "TRAPAR":
			case "TRAIPA":
			case "TRAMSK":
			case "DECWDE":
			case "DECWDT":
			case "DECWDB":
			case "DECWDL":
			case "DECWDR":
			case "DECWHL":
			case "DECWVL":
				ParameterParse(cmdStr, cmdval);
				ChangeComPara(cmdStr, ConnectParameters);
				break;
			// The written value is stored as it is, not hex-decoded as UpdateConfig does with
			// table values.
			case "INSTRI":
				m_TON = cmdval;
				break;
			case "INSUTR":
				m_TOFF = cmdval;
				break;
			}
		}

		/// <summary>
		/// array maps each char to one byte, with chars above 255 becoming 255. Only TRAIPA and
		/// TRAMSK use it.
		/// </summary>
		private void ParameterParse(string cmdstr, string cmdval)
		{
			byte[] array = new byte[cmdval.Length];
			int num = 0;
			char[] array2 = cmdval.ToArray<char>();
			for (int i = 0; i < array2.Length; i++)
			{
				char c = array2[i];
				if (c <= 'ÿ')
				{
					array[num++] = (byte)c;
				}
				else
				{
					array[num++] = 255;
				}
			}
			switch (cmdstr)
			{
			// Digit codes 0..9 map to 300 through 115200 baud; any other code stores 0.
			case "TRABAD":
			{
				int baudRate = 0;
				switch (cmdval)
				{
				case "0":
					baudRate = 300;
					break;
				case "1":
					baudRate = 600;
					break;
				case "2":
					baudRate = 1200;
					break;
				case "3":
					baudRate = 2400;
					break;
				case "4":
					baudRate = 4800;
					break;
				case "5":
					baudRate = 9600;
					break;
				case "6":
					baudRate = 19200;
					break;
				case "7":
					baudRate = 38400;
					break;
				case "8":
					baudRate = 57600;
					break;
				case "9":
					baudRate = 115200;
					break;
				}
				ConnectParameters.BaudRate = baudRate;
				break;
			}
			case "TRAD&S":
			{
				int dataBits = 0;
				StopBits stopBits = StopBits.One;
				// With parity None the code is ignored and 8 data bits with 1 stop bit are forced.
				// That is why UpdateConfig applies TRAPAR first.
				if (ConnectParameters.Parity == Parity.None)
				{
					ConnectParameters.DataBits = 8;
					ConnectParameters.StopBits = StopBits.One;
					break;
				}
				// Codes 0, 1 and 2 give 7/1, 7/2 and 8/1. Any other code stores 0 data bits with
				// one stop bit.
				switch (cmdval)
				{
				case "0":
					dataBits = 7;
					stopBits = StopBits.One;
					break;
				case "1":
					dataBits = 7;
					stopBits = StopBits.Two;
					break;
				case "2":
					dataBits = 8;
					stopBits = StopBits.One;
					break;
				}
				ConnectParameters.DataBits = dataBits;
				ConnectParameters.StopBits = stopBits;
				break;
			}
			case "TRAPAR":
			{
				Parity parity = Parity.None;
				// Codes 0, 1 and 2 give None, Odd and Even; any other code falls back to None.
				switch (cmdval)
				{
				case "0":
					parity = Parity.None;
					break;
				case "1":
					parity = Parity.Odd;
					break;
				case "2":
					parity = Parity.Even;
					break;
				}
				ConnectParameters.Parity = parity;
				if (ConnectParameters.Parity == Parity.None)
				{
					ConnectParameters.DataBits = 8;
					ConnectParameters.StopBits = StopBits.One;
				}
				break;
			}
			case "TRAPRM":
				if (cmdval == "1")
				{
					ConnectParameters.BaudRate = 9600;
					ConnectParameters.DataBits = 8;
					ConnectParameters.StopBits = StopBits.One;
					ConnectParameters.Parity = Parity.None;
				}
				break;
			case "TRAIPA":
				ConnectParameters.IP = array[cmdval.Length - 4].ToString() + "." + array[cmdval.Length - 3].ToString() + "." + array[cmdval.Length - 2].ToString() + "." + array[cmdval.Length - 1].ToString();
				break;
			case "TRAMSK":
				ConnectParameters.Mask = array[cmdval.Length - 4].ToString() + "." + array[cmdval.Length - 3].ToString() + "." + array[cmdval.Length - 2].ToString() + "." + array[cmdval.Length - 1].ToString();
				break;
			case "DECWDE":
			case "DECWDT":
			case "DECWDB":
			case "DECWDL":
			case "DECWDR":
			case "DECWHL":
			case "DECWVL":
				// A window change re-reads the window from the device. The HL/VL pair is tried
				// first, then the four single bounds. The size uses the same inclusive,
				// multiple-of-8 rule as UpdateConfig; a failed bound read leaves it as it was.
				switch (DeviceN)
				{
				// FS36N gets a fixed 832x640, and models not listed get 0x0. Only the FV models
				// query the device again.
				case DeviceNames.FS36N:
					ImageSize = new Size(832, 640);
					break;
				case DeviceNames.FV400:
				case DeviceNames.FV300:
				case DeviceNames.FV200:
				case DeviceNames.FV100:
				case DeviceNames.FV500:
				case DeviceNames.FV50:
				case DeviceNames.FV30:
				{
					CommandResponse commandResponse = SendCommand("DECWDE", CommandTypes.Read);
					if (commandResponse.Result > 0 && commandResponse.Value == "1")
					{
						string[] bounds = new string[4];
						CommandResponse commandResponse2 = SendCommand("DECWHL", CommandTypes.Read);
						if (commandResponse2.Result > 0)
						{
							CommandResponse commandResponse3 = SendCommand("DECWVL", CommandTypes.Read);
							if (commandResponse3.Result <= 0)
							{
								return;
							}
							bounds[0] = commandResponse3.Value.Substring(0, 4);
							bounds[1] = commandResponse3.Value.Substring(4, 4);
							bounds[2] = commandResponse2.Value.Substring(0, 4);
							bounds[3] = commandResponse2.Value.Substring(4, 4);
						}
						else
						{
							string[] boundTags = new string[]
							{
								"DECWDT",
								"DECWDB",
								"DECWDL",
								"DECWDR"
							};
							for (int i = 0; i < boundTags.Length; i++)
							{
								CommandResponse commandResponse4 = SendCommand(boundTags[i], CommandTypes.Read);
								if (commandResponse4.Result <= 0)
								{
									return;
								}
								bounds[i] = commandResponse4.Value;
							}
						}
						int width = (int.Parse(bounds[3]) - int.Parse(bounds[2]) + 1) / 8 * 8;
						int height = (int.Parse(bounds[1]) - int.Parse(bounds[0]) + 1) / 8 * 8;
						ImageSize = new Size(width, height);
						break;
					}
					switch (DeviceN)
					{
					case DeviceNames.FV100:
						ImageSize = new Size(1280, 960);
						break;
					case DeviceNames.FV200:
						ImageSize = new Size(1920, 1080);
						break;
					case DeviceNames.FV300:
						ImageSize = new Size(1280, 1024);
						break;
					case DeviceNames.FV500:
						ImageSize = new Size(2592, 2048);
						break;
					case DeviceNames.FV400:
						ImageSize = new Size(1600, 1200);
						break;
					case DeviceNames.FV50:
					case DeviceNames.FV30:
						ImageSize = new Size(1024, 800);
						break;
					default:
						ImageSize = new Size(1280, 1024);
						break;
					}
					break;
				}
				default:
					ImageSize = new Size(0, 0);
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Splits the SFL reply at the first "###". The part before it is GB2312-encoded and parsed
		/// into MTable; the rest becomes DList as trimmed non-empty lines, the first starting with
		/// "###". A reply with no "###", or one starting with it, is parsed whole as the table.
		/// </summary>
		private void ConfigFile(string answer)
		{
			int num = answer.IndexOf("###", 0, answer.Length);
			string text;
			string answer2;
			if (num > 0)
			{
				text = answer.Substring(0, num);
				answer2 = answer.Substring(num);
			}
			else
			{
				text = answer;
				answer2 = string.Empty;
			}
			MemoryStream stream = new MemoryStream(Encoding.GetEncoding("GB2312").GetBytes(text));
			try
			{
				ConfigParameters.MTable = CommonUtils.StringToDataTable(stream);
				// A parse error is only noted in m_Message and leaves an empty table, so
				// UpdateConfig then returns false on its row count.
				ConfigParameters.DList = new List<string>(from x in answer2.Split(new char[]
				{
					'\n'
				}, StringSplitOptions.RemoveEmptyEntries)
				select x.Trim());
			}
			catch (Exception ex)
			{
				m_Message = m_Message + "\nConfig file Parse Error!" + ex.Message;
			}
		}

		/// <summary>
		/// Reads the CFN reply line by line, decoded as GB2312. Any exception, including a bad size
		/// field, leaves SetNames as it was.
		/// </summary>
		private void ConfigFileNames(string answer)
		{
			MemoryStream inputStream = new MemoryStream(Encoding.GetEncoding("GB2312").GetBytes(answer));
			Dictionary<int, string> dictionary = new Dictionary<int, string>();
			try
			{
				Encoding encoding = Encoding.GetEncoding("GB2312");
				StreamReader streamReader = new StreamReader(inputStream, encoding);
				string text = "";
				int num = 0;
				int num2 = 0;
				while ((text = streamReader.ReadLine()) != null)
				{
					// Only the first line is checked for the size form: "size" followed by four
					// digits, such as "size0128".
					if (num == 0 && text.Length == 8)
					{
						if (text.StartsWith("size"))
						{
							num2 = int.Parse(text.Substring(4, 4));
						}
					}
					// Later lines starting with "s#" become entries keyed by their 0-based line
					// index, so a third line "s#Default" gives {2: "Default"}.
					if (num > 0 && text.Length > 2)
					{
						if (text.StartsWith("s#"))
						{
							dictionary.Add(num, text.Substring(2));
						}
					}
					num++;
				}
				if (num2 > 0)
				{
					int num3 = num2;
					using (Dictionary<int, string>.Enumerator enumerator = dictionary.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							KeyValuePair<int, string> current = enumerator.Current;
							num3 -= current.Value.Length;
						}
					}
				}
				streamReader.Close();
				ConfigParameters.SetNames = dictionary;
			}
			catch (Exception)
			{
			}
		}

		private bool Auto(string cmd, int timeout, out string infoStr)
		{
			bool result;
			if (State != ConnectionState.Disconnected && !IsReceiving)
			{
				if (SendCommandOnly(cmd, "", CommandTypes.Control) > 0)
				{
					if (Receive(out infoStr, timeout) <= 0)
					{
						infoStr = "no data receive ";
						result = false;
					}
					else if (infoStr.Length >= 6 && infoStr.StartsWith("\u0006C{") && infoStr.EndsWith("}\r"))
					{
						infoStr = infoStr.Substring(3, infoStr.Length - 5);
						result = true;
					}
					else if (infoStr.Length >= 3 && infoStr.StartsWith("\u0015"))
					{
						// A reply starting with char 21 is a refusal: empty info and false.
						// Anything else is returned with the "Device not support|" prefix.
						infoStr = string.Empty;
						result = false;
					}
					else
					{
						infoStr = "Device not support|" + infoStr;
						result = false;
					}
				}
				else
				{
					infoStr = "send data failed";
					result = false;
				}
			}
			else
			{
				infoStr = "disconnect or is receiving";
				result = false;
			}
			return result;
		}
        /// <summary>
        /// Signature for ResponseArrived, raised with each streamed image, message, end or error.
        /// </summary>
        public delegate void ResponseArrivedHandler(object sender, ResponseArrivedEventArgs e);
        public delegate void ProcessIncreasedEventHandle(object sender, ProcessIncreasedEventArgs e);
    }
}
