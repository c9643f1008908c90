/*
 * Drives one reader device over a serial port or TCP: it sends framed text commands and reads
 * replies, fetches images, decodes an image stream on a background thread, and listens on UDP for
 * pushed RAW images and messages. Private switches on ConnectT route reads and writes to the
 * serial or LAN helper. DeviceConnect must run first, because device type, image size, trigger
 * strings and firmware version all come from the config table it loads with SFL. State and
 * IsReceiving gate the port: the public command and image methods refuse most work while
 * disconnected or while a receive thread or transfer holds IsReceiving.
 */
using Dorrovan.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Dorrovan.SDK
{
    /// <summary>
    /// 系统类库，用于与FV、FS系列设备连接通信
    /// </summary>
    public class InfoSystem
    {

        #region 委托 事件

        /// <summary>
        /// 响应信息到达时处理程序
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        public delegate void ResponseArrivedHandler(object sender, ResponseArrivedEventArgs e);

        /// <summary>
        /// 接收Udp信息到达时处理程序
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        public delegate void UdpMessageArrivedHandler(object sender, ResponseArrivedEventArgs e);

        /// <summary>
        /// 进度增长时处理程序
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        public delegate void ProcessIncreasedEventHandle(object sender, ProcessIncreasedEventArgs e);

        /// <summary>
        /// 响应信息到达的事件
        /// </summary>
        public event ResponseArrivedHandler ResponseArrived;

        /// <summary>
        /// 接收Udp信息到达的事件
        /// </summary>
        public event UdpMessageArrivedHandler UdpMessageArrived;

        /// <summary>
        /// 进度增加事件
        /// </summary>
        public event ProcessIncreasedEventHandle ProcessIncreased;

        #endregion

        #region 变量定义
        /// <summary>
        /// Parser states of the UDP listener. FrameData waits for a 22-byte header. RawData and
        /// CommonData collect data packets for an image or a message. DiscordData throws datagrams
        /// away until the socket backlog shrinks.
        /// </summary>
        private enum ReceiveState
        {
            None,
            FrameData,
            RawData,
            ImageData,
            CommonData,
            DiscordData
        }
        /// <summary>
        /// Transport selector read by every private routing method below. A constructor sets it,
        /// and DeviceDisConnect sets it to None, after which the send, read and byte-count helpers
        /// return their no-transport codes.
        /// </summary>
        private ConnectType ConnectT;
        /// <summary>
        /// Only one helper is created, depending on which constructor ran, and the other stays
        /// null. Code that uses a helper directly must first know the transport from ConnectT or
        /// ConnectMode, as the USB thread does for _serSystem.
        /// </summary>
        private readonly SerSystem _serSystem;
        private readonly LanSystem _lanSystem;
        /// <summary>
        /// Trigger strings that SendTriggerON and SendTriggerOFF write unframed. They start as
        /// "TON" and "TOFF". UpdateConfig replaces them with hex-decoded table values, and a Menu
        /// write of INSTRI or INSUTR replaces them with the raw value through Update.
        /// </summary>
        private string m_TON = "TON";
        private string m_TOFF = "TOFF";
        /// <summary>
        /// Firmware version text read from the INFSLV tag. CompareVersion checks it against fixed
        /// versions to choose the stream parser in CameraStart and to decide whether DeviceConnect
        /// announces the UDP port with REMON. It is null after DeviceDisConnect.
        /// </summary>
        private string _SLV;
        /// <summary>
        /// First UDP port that StartUdpListening tries. Each port-in-use error advances it by 3,
        /// and the value that binds is the number sent to the device in REMON.
        /// </summary>
        private int udpport = 9000;
        /// <summary>
        /// Expected sender of UDP datagrams. It stays IPAddress.Any until StartUdpListening parses
        /// the device IP from the TCP endpoint, and it is used only to raise a warning.
        /// </summary>
        private IPAddress remoteUdpAddress = IPAddress.Any;
        /// <summary>
        /// Socket owned by the listener thread. StartUdpListening creates it, and StopUdpListening
        /// or the thread's own finally block closes it.
        /// </summary>
        private UdpClient udplistener;
        /// <summary>
        /// True while a UDP listener exists. It stops StartUdpListening from binding a second
        /// socket, and it keeps StopUdpListening from closing a socket that was never created.
        /// </summary>
        private bool isudplistening = false;
        /// <summary>
        /// Thread running one of the three stream parsers. CameraStop checks its IsAlive before
        /// sending CSMOFF and draining the input, then clears the reference.
        /// </summary>
        private Thread _imageAutoReceiveThread;//取图线程
        /// <summary>
        /// While true, DeviceConnect skips its SNH, CFN and CCM queries. StrToEnum resets it to
        /// false on every call.
        /// </summary>
        private bool isSimple = false;//是否为Simple
        /// <summary>
        /// Time of the last successful UpdateConfig. The 1970 start value is far in the past, so
        /// the first call never falls inside the reuse window.
        /// </summary>
        private DateTime lastConfigUpdateTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// 连接过程中的信息
        /// </summary>
        public string m_Message = string.Empty;
        #endregion

        #region 属性定义
        /// <summary>
        /// 接收图像标志
        /// </summary>
        public bool IsReceiving { get; protected set; }

        /// <summary>
        /// 命令类型
        /// </summary>
        public CommendTypes CommendT { get; set; }

        /// <summary>
        /// 连接状态
        /// </summary>
        public ConnectionState State { get; set; }

        /// <summary>
        /// 设备连接模式 0:SerialPort 1:Ethernet 2:USB
        /// </summary>
        public int ConnectMode { get; private set; }

        /// <summary>
        /// 设备名
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 计算机Sdk版本
        /// </summary>
        public string SdkVersion { get; } = "1.9.8";

        /// <summary>
        /// 当前连接设备的类型
        /// </summary>
        public DeviceNames DeviceN { get; set; }

        /// <summary>
        /// 默认等待时间
        /// </summary>
        public int DefaultTimeOut;

        /// <summary>
        /// 设备地址：上位机通信
        /// </summary>
        public int DeviceAddress;

        /// <summary>
        /// 图像大小
        /// </summary>
        public Size ImageSize;

        /// <summary>
        /// 设备名称 客户自定义
        /// </summary>
        public string ShowName;

        /// <summary>
        /// 设备的版本信息
        /// </summary>
        public DeviceInfo EquipmentVersionInfos { get; private set; }

        /// <summary>
        /// 串口及以太网连接参数
        /// </summary>
        public Connector ConnectParameters { get; private set; }

        /// <summary>
        /// 配置文件参数
        /// </summary>
        public ConfigFile ConfigParameters { get; private set; }

        #endregion

        #region 构造函数
        /// <summary>
        /// 支持串口连接的类库构造函数
        /// </summary>
        /// <param name="serialPort">串口</param>
        public InfoSystem(SerialPort serialPort)
        {
            // The serial helper wraps the caller's port; this class uses it without opening or
            // configuring it here. ChangeComPara later passes it new settings after Menu writes to
            // serial parameters.
            _serSystem = new SerSystem(serialPort);
            ConnectT = ConnectType.SerialPort;
            ConnectMode = 0;
            // Serial replies get a 1000 ms default wait, while the TCP constructors use 2000 ms.
            // Every SendCommand overload without a time argument uses this field.
            DefaultTimeOut = 1000;
            // The device address becomes the address byte of every command that SendCommandOnly
            // builds with Protocols.CreateCmd. Pre-framed byte arrays such as the image requests
            // do not use it.
            DeviceAddress = 2;
            State = ConnectionState.Disconnected;
            IsReceiving = false;
        }
        /// <summary>
        /// 支持TcpSocket连接的类库构造函数
        /// </summary>
        /// <param name="tcpSocket">TcpSocket</param>
        public InfoSystem(Socket tcpSocket)
        {
            // Both TCP constructors share the LAN helper and ConnectMode 1. ConnectMode 1 is the
            // only value that makes DeviceConnect start the UDP listener.
            _lanSystem = new LanSystem(tcpSocket);
            // TcpSocket and Tcpclient take the same branch in every routing switch. Only the
            // object handed to LanSystem differs between the two constructors.
            ConnectT = ConnectType.TcpSocket;
            ConnectMode = 1;
            DefaultTimeOut = 2000;
            DeviceAddress = 2;
            State = ConnectionState.Disconnected;
            IsReceiving = false;
        }

        /// <summary>
        /// 支持TcpClient连接的类库构造函数
        /// </summary>
        /// <param name="tcpClient">TcpClient</param>
        public InfoSystem(TcpClient tcpClient)
        {
            _lanSystem = new LanSystem(tcpClient);
            ConnectT = ConnectType.Tcpclient;
            ConnectMode = 1;
            DefaultTimeOut = 2000;
            DeviceAddress = 2;
            State = ConnectionState.Disconnected;
            IsReceiving = false;
        }
        #endregion

        #region 静态函数

        /// <summary>
        /// 获取本地mac地址
        /// </summary>
        /// <param name="address">ip地址</param>
        /// <returns>mac 地址</returns>
        public static byte[] GetMacAddress(IPAddress address)
        {
            // There are six bytes because an Ethernet MAC is six bytes. macAddrLen is passed by
            // ref, so SendARP can report how many bytes it filled.
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;

            byte[] b1 = address.GetAddressBytes();
            var num = ((uint)b1[3] << 24) + ((uint)b1[2] << 16) + ((uint)b1[1] << 8) + b1[0];
            // A non-zero return from SendARP means no MAC was resolved. The caller in
            // DeviceConnect catches this and stores an empty MAC instead of failing the
            // connection.
            if (SendARP(num, 0, macAddr, ref macAddrLen) != 0)
                throw new Exception("The ARP request failed.");

            return macAddr;
        }

        /// <summary>
        /// Windows IP Helper export. Passing 0 as srcIP leaves the choice of source interface to
        /// the system.
        /// </summary>
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        static extern int SendARP(uint destIP, uint srcIP, byte[] macAddress, ref uint macAddressLength);
        #endregion

        #region SDK方法

        /// <summary>
        /// 设备连接
        /// </summary>
        public bool DeviceConnect()
        {
            // Connecting already differs from Disconnected, so every SendCommand issued during the
            // connect, including the SFL read inside UpdateConfig, passes SendCommand's state
            // check.
            State = ConnectionState.Connecting;
            // Connection settings, version info and config are reset to empty placeholders before
            // anything is read, so a failed connect leaves no values from an earlier device.
            ConnectParameters = new Connector(0, 0, StopBits.One, Parity.None, "0.0.0.0", "0.0.0.0");
            EquipmentVersionInfos = new DeviceInfo("", "", "", "", "");
            // A fresh empty table has no columns, so UpdateConfig's reuse window never applies
            // during a connect and SFL is always requested.
            ConfigParameters = new ConfigFile(new DataTable(), new List<string>(), new Dictionary<int, string>());
            var now = DateTime.Now;
            // The config file must be read first. It sets Name, DeviceN, _SLV, ImageSize and the
            // trigger strings, and every later step in this method depends on them.
            if (UpdateConfig())//获取配置文件，解析设备型号和图像参数
            {
                State = ConnectionState.Connected;
                #region 设备版本信息
                // Each text field keeps the placeholder 无 when its tag is missing or its query
                // fails, so DeviceInfo never receives an empty version string.
                string sn, name, fwVersion = "无", decVersion = "无", engVersion = "无";
                // isSimple is reset by StrToEnum during UpdateConfig. It gates every extra query
                // so that a reduced device is only asked for the config file.
                if (isSimple == false)
                {
                    // SNH is sent as a Get. A Result above 0 means the reply began with ACK and
                    // ended with CR, and Value holds the text between those two bytes.
                    var cmdResponse = SendCommand("SNH", CommendTypes.Get);
                    if (cmdResponse.Result > 0)
                        sn = cmdResponse.Value;
                    else
                    {
                        // Failures during the connect are appended to m_Message instead of failing
                        // the connect, so a caller reads that text after DeviceConnect returns
                        // true.
                        m_Message += "\nNO SN Number";
                        sn = "无";
                    }
                }
                else
                    sn = "无";


                // Firmware, decoder and engine versions are read from the config table already
                // loaded, with no extra device queries. GetTableResult returns an empty string for
                // a missing tag or column, which keeps the placeholder.
                var fwTag = CommonUtils.GetTableResult(ConfigParameters.MTable, "INFFMW", "Value");
                if (fwTag != string.Empty)
                    fwVersion = fwTag;
                var decTag = CommonUtils.GetTableResult(ConfigParameters.MTable, "INFDEC", "Value");
                if (decTag != string.Empty)
                    decVersion = decTag;
                var engTag = CommonUtils.GetTableResult(ConfigParameters.MTable, "INFENG", "Value");
                if (engTag != string.Empty)
                    engVersion = engTag;

                //机型信息
                name = string.IsNullOrEmpty(ShowName) ? Name : ShowName;

                //获取配置文件中的其他信息
                string[] otherTags = new string[] { "INFPAR", "INFXXX", "INFFOC" };
                // Keys are the FullTagCh text of each tag and values are its Value field. A tag
                // with no FullTagCh entry is left out, so the dictionary can hold fewer than three
                // entries.
                Dictionary<string, string> otherInfos = new Dictionary<string, string>();
                foreach (var tag in otherTags)
                {
                    var fullTag = CommonUtils.GetTableResult(ConfigParameters.MTable, tag, "FullTagCh");
                    if (!string.IsNullOrEmpty(fullTag))
                        otherInfos.Add(fullTag, CommonUtils.GetTableResult(ConfigParameters.MTable, tag, "Value"));
                }
                EquipmentVersionInfos = new DeviceInfo(name, fwVersion, sn, decVersion, engVersion);
                EquipmentVersionInfos.OtherInfos = otherInfos;
                #endregion
                // The MAC lookup runs only on TCP, because it needs the remote IP from the LAN
                // helper's endpoint and an ARP request on the local network.
                if (ConnectT == ConnectType.Tcpclient || ConnectT == ConnectType.TcpSocket)
                {
                    try
                    {
                        // The IP is taken from the endpoint text by cutting at the first ':'. This
                        // assumes an "a.b.c.d:port" IPv4 form; an IPv6 endpoint would fail to
                        // parse and fall into the catch below.
                        var mac = GetMacAddress(IPAddress.Parse(_lanSystem._EndPoint.ToString().Substring(0, _lanSystem._EndPoint.ToString().IndexOf(':'))));
                        // Each byte is written as two uppercase hex digits joined by colons.
                        // Example: bytes 00 1A 2B 3C 4D 5E become "00:1A:2B:3C:4D:5E".
                        EquipmentVersionInfos.DeviceMacAddress = string.Join(":", mac.Select(z => z.ToString("X2")).ToArray());
                    }
                    catch
                    {
                        EquipmentVersionInfos.DeviceMacAddress = string.Empty;
                    }

                }
                //获取设备配置中的配置文件名称

                if (isSimple == false)
                {
                    // CFN returns the text of the configuration-set name list. On success
                    // ConfigFileNames parses it into ConfigParameters.SetNames; on failure only
                    // m_Message records the result code.
                    var responseTs = SendCommand("CFN", CommendTypes.Get);
                    if (responseTs.Result > 0)
                        ConfigFileNames(responseTs.Value);
                    else
                        m_Message += "\n" + "CFN" + " Get Fail" + "|" + responseTs.Result;
                }

                //FV50 FV30串口模式默认为RS232
                if (DeviceN == DeviceNames.FV50 || DeviceN == DeviceNames.FV30)
                {
                    if (ConnectT == ConnectType.SerialPort && isSimple == false)
                    {
                        // ConnectMode is set to 0 before the query, so a failed CCM read leaves
                        // the link in plain serial mode, where CameraStart refuses to stream.
                        ConnectMode = 0;
                        var response = SendCommand("CCM", CommendTypes.Get);
                        if (response.Result > 0)
                        {
                            // A CCM value starting with "2" switches ConnectMode to 2. That is the
                            // only mode in which CameraStart starts the USB receive thread on a
                            // serial link.
                            if (response.Value.StartsWith("2"))
                                ConnectMode = 2;
                        }
                        else
                            m_Message += "\n" + "CCM" + " Get Fail" + "|" + response.Result;
                    }
                }

                // UDP image push is only set up for Ethernet connections. ConnectMode stays 1 only
                // for the TCP constructors; the serial path may change it to 2 above but never to
                // 1.
                if (ConnectMode == 1)
                {
                    StartUdpListening();
                    // The device is told the local UDP port only when listening actually started
                    // and its firmware version is newer than V1.9.6. Older firmware gets no REMON
                    // command.
                    if (isudplistening && CommonUtils.CompareVersion(_SLV, "V1.9.6") == 1)
                    {
                        // The command is the text REMON followed by the bound port, for example
                        // REMON9000. It is sent as a Control command without going through
                        // SendCommand's reply handling.
                        SendCommandOnly($"REMON{udpport}", string.Empty, CommendTypes.Control);
                        // The REMON reply is read only if bytes are already waiting after 200 ms.
                        // A silent device does not block the connect.
                        Thread.Sleep(200);
                        string message = "";
                        if (BytesToRead() > 0)
                            Receive(out message, 200);
                        // The event carries the bound local endpoint and any reply text that was
                        // read, so subscribers can see which port was announced and what the
                        // device answered.
                        RaiseUdpMessageArrivedEvent(ResponseType.Message, new MemoryStream(), Encoding.UTF8.GetBytes($"udp listen on:{udplistener.Client.LocalEndPoint};send udpport message,receive:{message}"), 0);
                    }
                }
                return true;
            }
            // On a failed config read, camera streaming and trigger are both switched off. This
            // covers a device left streaming by an earlier session, whose bytes would corrupt the
            // config reply.
            SendCancelCmd();
            State = ConnectionState.Disconnected;
            return false;

        }


        /// <summary>
        /// Both cancel commands go out while State is still Connecting. SendTriggerOFF needs a
        /// non-Disconnected state, and CSMOFF is sent through SendCommandOnly, which has no state
        /// check.
        /// </summary>
        private void SendCancelCmd()
        {
            // The short sleeps space the cancel commands so the device sees CSMOFF and the
            // trigger-off string as separate messages.
            Thread.Sleep(5);
            SendCommandOnly("CSMOFF", "", CommendTypes.Control);
            Thread.Sleep(20);
            SendTriggerOFF();
        }

        /// <summary>
        /// 设备断开连接
        /// </summary>
        public void DeviceDisConnect()
        {
            // ConnectT is set to None first, so every Sendbytes/Readbytes/BytesToRead call after
            // this returns its "no transport" value (-2 or 0) instead of touching the port.
            ConnectT = ConnectType.None;
            State = ConnectionState.Disconnected;
            m_Message = string.Empty;
            // Clearing _SLV makes later version comparisons run against null until UpdateConfig
            // runs again.
            Name = _SLV = ShowName = null;
            // Every cached device value returns to the same empty placeholders that DeviceConnect
            // starts with, so reading properties after a disconnect shows no data from the last
            // device.
            EquipmentVersionInfos = new DeviceInfo("", "", "", "", "");
            ImageSize = new Size(0, 0);
            ConfigParameters = new ConfigFile(new DataTable(), new List<string>(), new Dictionary<int, string>());
            ConnectParameters = new Connector(0, 0, StopBits.One, Parity.None, "0.0.0.0", "0.0.0.0");
            // The UDP listener is stopped last. Its blocked Receive then fails, and the thread
            // exits through its handler and finally block.
            StopUdpListening();
        }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="cmdStr"> 命令代码</param>
        /// <param name="cmdval"> 命令值</param>
        /// <param name="type">命令类型:G、M、T、C、R、D</param>
        /// <param name="time">等待时间 单位ms</param>
        /// <returns>命令响应</returns>
        public CommendResponse SendCommand(string cmdStr, string cmdval, CommendTypes type, int time)
        {
            // Result codes: -2 means not sent or unknown error, and it is also returned when the
            // state forbids sending. A positive value is the receive result from the transport.
            var result = -2; //default is unknown error -2
            // The enum name, for example "Get" or "Menu", is the cmdtype that CommendResponse
            // inspects by its first letter, so the reply parsing follows the spelling of the type.
            string commendTStr = type.ToString();
            // CommendT is shared state that Receive reads to choose its reply reader, so it must
            // be set before any send or receive in this call.
            CommendT = type;
            CommendResponse commendResponse;
            // No command may be sent while not connected or while a streaming/transfer thread owns
            // the port. Otherwise its reply bytes would be read by the wrong reader.
            if (State != ConnectionState.Disconnected && !IsReceiving)//可以发送命令
            {
                switch (CommendT)
                {
                    case CommendTypes.Get:
                        // Get and Download have their own send and receive sequences. Every other
                        // type sends once and reads a single reply.
                        commendResponse = SendGCommand(cmdStr, cmdval, time);
                        break;
                    case CommendTypes.Download:
                        commendResponse = SendDCommand(cmdStr, cmdval, time);
                        break;
                    default:
                        // Here the clock starts before the send. SendGCommand and SendDCommand
                        // start it after their first send, so CommandTime covers slightly
                        // different spans depending on the type.
                        var begintime = DateTime.Now;
                        result = SendCommandOnly(cmdStr, cmdval, type);
                        if (result > 0)
                        {
                            // Receive returns a byte count or an error code. That number becomes
                            // the Result that CommendResponse interprets against the reply text.
                            result = Receive(out string answer, time);
                            commendResponse = new CommendResponse(cmdStr, commendTStr, result, answer, DateTime.Now.Subtract(begintime));

                        }
                        else
                        {
                            // A failed send keeps its own code. CommendResponse fills Value with
                            // text only for -2 and -1, so any other failure code leaves Value
                            // empty.
                            commendResponse = new CommendResponse(result, DateTime.Now.Subtract(begintime));
                        }
                        break;
                }

            }
            else//正在取图发送命令
            {
                // While streaming, only Control commands, such as the one that stops streaming,
                // are sent. They are fire-and-forget because the receive thread consumes every
                // incoming byte.
                if (State != ConnectionState.Disconnected && IsReceiving)
                {
                    // While streaming, a non-Control command leaves result at -2 and returns at
                    // once, so the caller sees "Data send failure " without anything being sent.
                    var begintime = DateTime.Now;
                    if (CommendT == CommendTypes.Control)
                    {
                        result = SendCommandOnly(cmdStr, cmdval, type);
                        commendResponse = new CommendResponse(result, DateTime.Now.Subtract(begintime));
                    }
                    else
                        commendResponse = new CommendResponse(result, new TimeSpan(0));
                }
                else
                    commendResponse = new CommendResponse(result, new TimeSpan(0));
            }

            // When a Menu command is acknowledged with "06", the local copy of connection and
            // image parameters is refreshed, so ImageSize and serial settings track the change on
            // the device.
            if (commendTStr.StartsWith("M") && commendResponse.Result == 1 && commendResponse.Value == "06")
                Update(cmdStr, cmdval);//更新配置

            return commendResponse;
        }

        /// <summary>
        /// 发送二进制命令
        /// </summary>
        /// <param name="cmdStr">命令代码</param>
        /// <param name="value">命令值</param>
        /// <param name="type">命令类型:G、M、T、C、R、D</param>
        /// <param name="time">等待时间 单位ms</param>
        public CommendResponse SendCommand(string cmdStr, byte[] value, CommendTypes type, int time)
        {
            // Bytes are mapped one-to-one to chars so binary values travel through the string
            // command path unchanged.
            return SendCommand(cmdStr, CommonUtils.BytesToCharString(value, 0, value.Length), type, time);

        }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="cmdStr">命令代码</param>
        /// <param name="value">命令值</param>
        /// <param name="type">命令类型:G、M、T、C、R、D</param>
        public CommendResponse SendCommand(string cmdStr, byte[] value, CommendTypes type)
        {
            return SendCommand(cmdStr, value, type, DefaultTimeOut);
        }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="cmdStr">命令代码</param>
        /// <param name="value">命令值</param>
        /// <param name="type">命令类型:G、M、T、C、R、D</param>
        public CommendResponse SendCommand(string cmdStr, string value, CommendTypes type)
        {
            return SendCommand(cmdStr, value, type, DefaultTimeOut);
        }
        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="cmdStr">命令代码</param>
        /// <param name="type">命令类型:G、M、T</param>
        public CommendResponse SendCommand(string cmdStr, CommendTypes type)
        {
            // An empty value with DefaultTimeOut is the usual query form, for example
            // SendCommand("SNH", CommendTypes.Get) as used by DeviceConnect.
            return SendCommand(cmdStr, "", type, DefaultTimeOut);
        }

        /// <summary>
        /// 发送T命令
        /// </summary>
        /// <param name="cmdStr">命令代码</param>
        /// <param name="valueT">命令值</param>
        /// <returns>命令响应</returns>
        public CommendResponse SendCommand(string cmdStr, Dictionary<string, string> valueT)
        {
            // The dictionary form always builds a T-type command. SendTCommand checks and encodes
            // each key and value pair before anything is sent.
            return SendTCommand(cmdStr, valueT, DefaultTimeOut);
        }

        /// <summary>
        /// 获取图像
        /// </summary>
        /// <returns>图像响应</returns>
        public ImageResponse GetImage()
        {
            // The returned stream belongs to the caller through ImageResponse. On a send failure
            // no stream is attached.
            var stream = new MemoryStream();
            var spantime = new TimeSpan(0);
            var result = -2;
            if (State != ConnectionState.Disconnected && !IsReceiving)
            {
                DateTime begintime = DateTime.Now;
                // PHTSHT is sent as a Control command, and its reply is the image itself.
                // ImageReceive reads it until one of the model-specific end markers appears.
                result = SendCommandOnly("PHTSHT", "", CommendTypes.Control);
                if (result > 0)
                {
                    // The stream is attached whatever the read returned, so a failed read still
                    // hands back a stream, which may hold partial data.
                    result = ImageReceive(DeviceN, ref stream);
                    spantime = DateTime.Now.Subtract(begintime);
                    return new ImageResponse(result, stream, spantime);
                }
                spantime = DateTime.Now.Subtract(begintime);
                return new ImageResponse(result, spantime);
            }
            else
                return new ImageResponse(result, spantime);
        }

        /// <summary>
        /// 获取最近图像
        /// </summary>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <returns>图像响应</returns>
        public ImageResponse GetLastImage(int width, int height)
        {
            // This overload sends through LanSendbytes, so on a serial link the send returns -2
            // and the response carries -2 without any read.
            if (State != ConnectionState.Disconnected && !IsReceiving)
                return FvGetLastImage(width, height);
            else
                return new ImageResponse(-2, new TimeSpan(0));

        }

        /// <summary>
        /// 获取最近图像
        /// </summary>
        /// <returns>图像响应</returns>
        public ImageResponse GetLastImage()
        {
            // These byte arrays are pre-framed commands that are sent as-is, bypassing
            // Protocols.CreateCmd and DeviceAddress.
            byte[] data = { 0x02, 0x47, 0x0D, 0x4C, 0x49, 0x4D, 0x03 };
            // The byte-array path sends through Sendbytes and reads through the two-transport
            // image reader, so it works on both serial and TCP links.
            if (State != ConnectionState.Disconnected && !IsReceiving)
                return FvGetLastImage(data);
            else
                return new ImageResponse(-2, new TimeSpan(0));
        }

        /// <summary>
        /// 获取RAW图像
        /// </summary>
        /// <returns>图像响应</returns>
        public ImageResponse GetRawImage()
        {
            // RAW retrieval uses the same reader as GetLastImage. Only the request bytes differ.
            byte[] data = { 0x02, 0x43, 0x0D, 0x52, 0x41, 0x57, 0x49, 0x4D, 0x47, 0x03 };
            if (State != ConnectionState.Disconnected && !IsReceiving)
                return FvGetLastImage(data);
            else
                return new ImageResponse(-2, new TimeSpan(0));
        }

        /// <summary>
        /// 获取成功读取的图像
        /// </summary>
        /// <returns>图像响应</returns>
        public ImageResponse GetLastSucImage()
        {
            byte[] data = { 0x02, 0x47, 0x0D, 0x53, 0x55, 0x43, 0x03 };
            if (State != ConnectionState.Disconnected && !IsReceiving)
            {
                // Only FV-series devices support last-successful and failed image retrieval. Every
                // other type gets -2 without anything being sent.
                switch (DeviceN)
                {
                    case DeviceNames.FV300:
                    case DeviceNames.FV500:
                    case DeviceNames.FV200:
                    case DeviceNames.FV400:
                    case DeviceNames.FV100:
                    case DeviceNames.FV50:
                    case DeviceNames.FV30:
                        return FvGetLastImage(data);
                    default:
                        return new ImageResponse(-2, new TimeSpan(0));
                }
            }
            else
                return new ImageResponse(-2, new TimeSpan(0));
        }


        /// <summary>
        /// 获取失败图像
        /// </summary>
        /// <returns>图像响应</returns>
        public ImageResponse GetLastFalImages()
        {
            // Same FV-only rule as GetLastSucImage. The failure-image path may return a list of
            // images instead of a single stream; see FvGetLastFalImages.
            if (State != ConnectionState.Disconnected && !IsReceiving)
            {
                switch (DeviceN)
                {
                    case DeviceNames.FV300:
                    case DeviceNames.FV500:
                    case DeviceNames.FV200:
                    case DeviceNames.FV400:
                    case DeviceNames.FV100:
                    case DeviceNames.FV50:
                    case DeviceNames.FV30:
                        return FvGetLastFalImages();
                    default:
                        return new ImageResponse(-2, new TimeSpan(0));
                }
            }
            else
                return new ImageResponse(-2, new TimeSpan(0));
        }

        /// <summary>
        /// 数据下载，获取传输文件如失败图像,trace等数据
        /// </summary>
        /// <param name="path">保存文件的路径</param>
        /// <param name="filename">文件名，目前只支持 LOGIMG，LOGIGT</param>
        public int ImageDown(string path, string filename)
        {
            // Downloads are implemented only for TCP. On a serial link FileDownload returns -2.
            if (State != ConnectionState.Disconnected && !IsReceiving)
                return FileDownload(path, filename);
            else
                return -2;
        }


        #endregion



        #region  UDP接收数据
        /// <summary>
        /// 开启 udp 监听
        /// </summary>
        private void StartUdpListening()
        {
            // A listener that is already running is kept, and an informational event reports that
            // no new socket was bound.
            if (isudplistening == false)
            {
                // Ports are probed from 9000 in steps of 3 until one binds, with 9200 as the
                // limit. Error 10048 is the Winsock "address in use" code; any other bind error
                // stops the search.
                while (udpport >= 9000 && udpport < 9200)
                {
                    try
                    {
                        // UdpClient(port) binds that port on all local interfaces. The constructor
                        // throws SocketException when the bind fails, which drives the port search
                        // below.
                        udplistener = new UdpClient(udpport);
                        // The 10 MB receive buffer lets whole RAW frames queue while the listener
                        // thread is busy parsing, so fewer datagrams are dropped.
                        udplistener.Client.ReceiveBufferSize = 10485760;
                        isudplistening = true;
                        break;
                    }
                    catch (SocketException se)
                    {
                        if (se.ErrorCode == 10048)
                        {
                            // Stepping by 3 gives 9000, 9003, ... 9198; the next value, 9201, ends
                            // the loop.
                            udpport += 3;
                            continue;
                        }
                        else//不是端口占用错误
                        {
                            // Any error other than port-in-use is reported and returns with
                            // isudplistening false, so DeviceConnect skips the REMON announcement.
                            RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes(se.Message), 0);
                            return;
                        }
                    }
                }
                // udpport is left at its last value, so a later reconnect resumes the search from
                // there instead of from 9000.
                if (udpport >= 9200)//暂无可用端口
                {
                    RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes("No available Udp Port!"), 0);
                    isudplistening = false;
                }
                else//有可用udp
                {
                    // remoteUdpAddress is the device IP from the TCP endpoint. It is used only to
                    // warn about the first datagram, never to filter traffic.
                    IPAddress.TryParse(_lanSystem._EndPoint.ToString().Split(':')[0], out remoteUdpAddress);
                    // The listener runs on a background thread, so it does not keep the process
                    // alive, and it owns udplistener until it exits.
                    new Thread(UdpListener) { Name = "udp listener", IsBackground = true }.Start();
                }
            }
            else
            {
                RaiseUdpMessageArrivedEvent(ResponseType.Message, new MemoryStream(), Encoding.UTF8.GetBytes("The udp listening is enabled, no need to enable it again"), 0);
            }
        }

        /// <summary>
        /// Closing the socket from the caller's thread makes the blocked Receive in UdpListener
        /// throw, and that ends the listener thread.
        /// </summary>
        private void StopUdpListening()
        {
            if (isudplistening)
            {
                try
                {
                    // The flag is cleared before Close so that the listener thread's finally block
                    // and a later StartUdpListening both see the stopped state.
                    isudplistening = false;
                    udplistener.Close();
                }
                catch (Exception ex)
                {
                    // A Close failure is reported as a UDP error event and never thrown to the
                    // caller, for example to DeviceDisConnect.
                    RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes(ex.Message), 0);
                }
            }
        }

        /// <summary>
        /// 启动 udp监听
        /// </summary>
        private void UdpListener()
        {
            // Receive overwrites remotePoint with the sender's address and port for each datagram.
            // The first value is what the socket is later connected to.
            var remotePoint = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                bool isConnected = false;
                // Parsing starts in FrameData, so data packets are dropped until a RAW or MSG
                // header has set packetTag and the expected length.
                ReceiveState receiveState = ReceiveState.FrameData;
                DateTime startDate = DateTime.Now;
                // The values of 1024 are placeholders until a header sets the real ones. imageNo
                // is the sequence number of the current image or message, and frameNo is the index
                // of the last packet.
                int dataLength = 1024, receiveLength = 0, imagewidth = 1024, imageheight = 1024, imageNo = 0, frameNo = 0;
                // memoryStream assembles the current RAW image, memoryStream2 carries a rejected
                // datagram to the error event, and messageStream collects the MSG payload.
                MemoryStream memoryStream = new MemoryStream(), memoryStream2 = new MemoryStream(), messageStream = new MemoryStream();
                // imagedata is the all-zero source used to pre-fill memoryStream. rawBuffer is
                // handed to ParseRawImageData as its read buffer.
                var imagedata = new byte[dataLength];
                var rawBuffer = new byte[dataLength];

                // Every header starts with STA at offset 0 and ends with END at offset 19, and RAW
                // or MSG at offset 3 names the payload type.
                byte[] starttagbytes = Encoding.ASCII.GetBytes("STA"),
                    endtagbytes = Encoding.ASCII.GetBytes("END"),
                    Rawtagbytes = Encoding.ASCII.GetBytes("RAW"),
                    Msgtagbytes = Encoding.ASCII.GetBytes("MSG");
                // packetTag is copied from bytes 6 to 8 of each accepted header. Every following
                // data packet must begin with these three bytes.
                var packetTag = new byte[3];
                while (true)
                {
                    // Receive blocks until a datagram arrives. A Close from another thread makes
                    // it throw, which leaves the loop through the catch blocks.
                    var bytes = udplistener.Receive(ref remotePoint);
                    // The socket is connected to whoever sends the first datagram, even after an
                    // address or port warning. From then on the OS drops datagrams from any other
                    // source.
                    if (isConnected == false)
                    {
                        if (!remotePoint.Address.Equals(remoteUdpAddress))
                        {
                            // An address mismatch is only reported. The code below still connects
                            // to this sender, so the warning does not stop the stream.
                            RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(),
                                Encoding.UTF8.GetBytes(
                                    $"warning: ip not match,receive from {remotePoint.Address},expect from {remoteUdpAddress}"), 0);
                        }
                        else if (remotePoint.Port < 9001 || remotePoint.Port > 9010)
                        {
                            RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(),
                                Encoding.UTF8.GetBytes(
                                    $"warning: remote udp port is {remotePoint.Port},expect between 9001 ~ 9010"), -1);

                        }
                        udplistener.Connect(remotePoint);
                        RaiseUdpMessageArrivedEvent(ResponseType.Message, new MemoryStream(), Encoding.UTF8.GetBytes($"receive first udp packet;{udplistener.Client.LocalEndPoint} connect to {remotePoint}"), 0);
                        // The flag makes the sender checks and Connect run once per listener. A
                        // restarted listener is a new thread, so it starts unconnected again.
                        isConnected = true;
                    }

                    // In discard mode, received datagrams are thrown away until the socket backlog
                    // falls to about 3 MB (3167232 bytes). Then parsing resumes, waiting for a new
                    // frame header.
                    if (receiveState == ReceiveState.DiscordData)
                    {
                        if (udplistener.Available > 3167232)
                            continue;
                        // Parsing resumes in FrameData. Any image or message cut off by the
                        // discard is abandoned, and its buffer is set up again by the next header.
                        RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes($"Excess data has been discarded"), 0);
                        receiveState = ReceiveState.FrameData;
                        continue;
                    }
                    // A backlog above about 7 MB (7390208 bytes) means parsing cannot keep up, so
                    // the listener switches to discard mode rather than fall further behind.
                    if (udplistener.Available > 7390208)
                    {
                        RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes($"Data exceeds processing capacity"), 0);
                        receiveState = ReceiveState.DiscordData;
                        continue;
                    }
                    //检查是否为帧数据
                    if (bytes.Length == 22 && CommonUtils.IsBytesInIndex(bytes, 0, starttagbytes) && CommonUtils.IsBytesInIndex(bytes, 19, endtagbytes))
                    {
                        // Only an unfinished RAW image is flushed by a new header. An unfinished
                        // MSG payload is dropped without an event when its state is replaced.
                        switch (receiveState)
                        {
                            // A new header arriving while a RAW image is incomplete flushes the
                            // partial image, but only if it started less than 3 s ago. Older
                            // partial images are dropped silently.
                            case ReceiveState.RawData:
                                if (DateTime.Now.Subtract(startDate).TotalMilliseconds < 3000)
                                    ParseRawImageData(dataLength, imagewidth, imageheight, imageNo, memoryStream, rawBuffer, packetTag);
                                break;
                            default:
                                break;
                        }

                        //处理Raw数据
                        if (CommonUtils.IsBytesInIndex(bytes, 3, Rawtagbytes))
                        {
                            // RAW header: width is 4 ASCII digits at 9 and height is 4 at 13.
                            // Example: "06400480" gives 640x480, so dataLength is 307200.
                            if (int.TryParse(Encoding.ASCII.GetString(bytes, 9, 4), out int imagewidth_tmp) && int.TryParse(Encoding.ASCII.GetString(bytes, 13, 4), out int imageheight_tmp))
                            {
                                // The 8..2560 limits cap dataLength at 6553600 bytes, so a corrupt
                                // header cannot make an unbounded allocation.
                                if (imagewidth_tmp >= 8 && imagewidth_tmp <= 2560 && imageheight_tmp >= 8 && imageheight_tmp <= 2560)
                                {
                                    // startDate marks when this image began. The 3-second flush
                                    // rule above measures from it.
                                    startDate = DateTime.Now;
                                    dataLength = imagewidth_tmp * imageheight_tmp;
                                    imagewidth = imagewidth_tmp;
                                    imageheight = imageheight_tmp;
                                    // The sequence number is big-endian. Example: bytes 0x01 0x02
                                    // give 258. Data packets must carry the same number to be
                                    // accepted.
                                    imageNo = bytes[17] * 0x100 + bytes[18];
                                    // The 3-byte tag from the header becomes the prefix every
                                    // following data packet must start with.
                                    packetTag[0] = bytes[6];
                                    packetTag[1] = bytes[7];
                                    packetTag[2] = bytes[8];
                                    receiveState = ReceiveState.RawData;
                                    // The stream is reused only when it is already the exact image
                                    // size; otherwise it is reallocated. It is pre-filled with
                                    // zeros to dataLength, so missing packets leave black rows and
                                    // positioned writes never extend it.
                                    if (memoryStream.Length == dataLength)
                                        memoryStream.Seek(0, SeekOrigin.Begin);
                                    else
                                        memoryStream = new MemoryStream();
                                    // imagedata only grows and is all zeros, serving as the fill
                                    // source. It is never written to.
                                    if (imagedata.Length < dataLength)
                                        imagedata = new byte[dataLength];
                                    memoryStream.Write(imagedata, 0, dataLength);
                                    // receiveLength restarts at 0 for each image. The stream
                                    // already has dataLength zero bytes, so completion is judged
                                    // by payload received, not by stream length.
                                    receiveLength = 0;
                                }
                                else
                                {
                                    // A size outside 8..2560 leaves the state, packetTag and
                                    // buffers as they were, so an image already in progress keeps
                                    // collecting packets.
                                    RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes("RAW image size error"), 0);
                                }
                            }
                            else
                                RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes("RAW image size parse Fail"), 0);
                        }
                        //处理Message数据
                        else if (CommonUtils.IsBytesInIndex(bytes, 3, Msgtagbytes))
                        {
                            // MSG header: the payload length is 8 ASCII digits at 9 and must be
                            // 1..4999. The payload is collected in order, with no positioning by
                            // packet number.
                            if (int.TryParse(Encoding.ASCII.GetString(bytes, 9, 8), out int dataLength_tmp) && dataLength_tmp < 5000 && dataLength_tmp > 0)
                            {
                                startDate = DateTime.Now;
                                dataLength = dataLength_tmp;
                                // Example: bytes 0x00 0x07 give sequence 7. Every data packet of
                                // this message must carry 7 at offsets 3 and 4.
                                imageNo = bytes[17] * 0x100 + bytes[18];
                                packetTag[0] = bytes[6];
                                packetTag[1] = bytes[7];
                                packetTag[2] = bytes[8];
                                receiveState = ReceiveState.CommonData;
                                // Each message gets a new stream, because the finished stream is
                                // handed to subscribers and must not be written again.
                                messageStream = new MemoryStream();
                                receiveLength = 0;
                            }
                            else
                                RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes($"Msg Format Error,length parse fail"), 0);
                        }
                        else
                        {
                            // A valid 22-byte header with any other type tag is reported and
                            // leaves the current state unchanged.
                            RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes("Unknown Frame data"), 0);
                        }
                        // continue skips the data-packet path, so a header datagram is never
                        // written into an image or message as payload.
                        continue;
                    }

                    // Data packets carry a 7-byte header plus at most 1024 payload bytes, so valid
                    // lengths are 8..1031. Anything else is reported together with its raw bytes.
                    if ((bytes.Length < 8) || (bytes.Length > 1031))
                    {
                        // The rejected datagram is copied into a new stream, so subscribers can
                        // inspect its exact bytes in the error event.
                        memoryStream2 = new MemoryStream();
                        memoryStream2.Write(bytes, 0, bytes.Length);
                        RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, memoryStream2, Encoding.UTF8.GetBytes("Unknown data"), 0);
                        continue;
                    }
                    //处理数据包数据
                    if (receiveState != ReceiveState.RawData && receiveState != ReceiveState.CommonData)
                        continue;
                    // The three-byte prefix must match the tag of the last accepted header.
                    // Packets that belong to another stream type are reported below.
                    if (CommonUtils.IsBytesInIndex(bytes, 0, packetTag))
                    {
                        // Packet header: 3-byte tag, 2-byte big-endian sequence number at 3, and
                        // 2-byte big-endian packet index at 5.
                        int dataNumber = bytes[3] * 256 + bytes[4];
                        frameNo = bytes[5] * 256 + bytes[6];
                        // A packet with a different sequence number is reported but not stored, so
                        // late packets from an earlier image cannot overwrite the current one.
                        if (imageNo != dataNumber)
                        {
                            RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(),
                                Encoding.UTF8.GetBytes($"data number not match ;actual: {dataNumber} | tags:{CommonUtils.BytesToHex(bytes, 0, 7)}"), 0);
                        }
                        else
                        {
                            if (receiveState == ReceiveState.RawData)
                            {
                                // Packet N covers bytes N*1024 onward. A packet that would run
                                // past the image is rejected. Example: a 640x480 image gives 300
                                // packets, indices 0..299.
                                if (frameNo * 1024 + bytes.Length - 7 > dataLength)
                                    RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes($"frmae number out of range|frmaeNO:{frameNo}|frame data length={bytes.Length - 7}"), 0);
                                else
                                {
                                    // Example: packet index 5 is written at offset 5120. Because
                                    // the stream was pre-filled, the write replaces zeros in place
                                    // instead of appending.
                                    memoryStream.Seek(frameNo * 1024, SeekOrigin.Begin);
                                    memoryStream.Write(bytes, 7, bytes.Length - 7);
                                    // receiveLength counts payload bytes, not distinct packets. A
                                    // duplicated packet counts twice and can finish the image
                                    // early while another packet is still missing.
                                    receiveLength = receiveLength + bytes.Length - 7;//数据包图像长度
                                    if (receiveLength >= dataLength)
                                    {
                                        // On completion the image is converted and raised, and the
                                        // state returns to FrameData. memoryStream keeps its
                                        // length, so a next image of the same size reuses it.
                                        ParseRawImageData(dataLength, imagewidth, imageheight, imageNo, memoryStream, rawBuffer, packetTag);
                                        receiveState = ReceiveState.FrameData;
                                    }
                                }
                            }
                            else if (receiveState == ReceiveState.CommonData)
                            {
                                // MSG payload is appended in arrival order. The packet index read
                                // above is not used on this path.
                                messageStream.Write(bytes, 7, bytes.Length - 7);
                                receiveLength = receiveLength + bytes.Length - 7;//收到的数据包长度
                                if (receiveLength >= dataLength)//download结束
                                {
                                    // The message bytes are the text MSG and the data stream holds
                                    // the payload. The stream position is left at its end after
                                    // the writes, so a reader must rewind it.
                                    RaiseUdpMessageArrivedEvent(ResponseType.Message, messageStream, Encoding.UTF8.GetBytes("MSG"), 0);
                                    receiveState = ReceiveState.FrameData;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A datagram of valid length whose prefix differs from packetTag is
                        // reported and discarded, and the current state is kept.
                        RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes("data type not support"), 0);
                    }
                }
            }

            catch (SocketException se)
            {
                // 10004 is the Winsock "interrupted call" code raised when StopUdpListening closes
                // the socket during Receive, so it is not reported as an error.
                if (se.ErrorCode != 10004)
                    RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes(se.Message), 0);
            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown by a subscriber's event handler, is
                // reported and also ends the listener thread.
                RaiseUdpMessageArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.UTF8.GetBytes(ex.Message), 0);

            }
            finally
            {
                // The finally block always closes the socket and clears the flag, so the next
                // StartUdpListening creates a new listener.
                isudplistening = false;
                udplistener.Close();
            }
        }

        /// <summary>
        /// packetTag, the 3-byte tag of the data packets, is passed to subscribers as the event
        /// message.
        /// </summary>
        private void ParseRawImageData(int dataLength, int imagewidth, int imageheight, int imageNo, MemoryStream memoryStream, byte[] imagedata, byte[] packetTag)
        {
            // imagedata is replaced locally when its size differs, so the caller's buffer is not
            // resized and the new array is allocated again on every frame of a different size.
            if (imagedata.Length != dataLength)
                imagedata = new byte[dataLength];
            // The position is reset because the last packet write left it somewhere inside the
            // image.
            memoryStream.Position = 0;
            // The first dataLength bytes of the pre-filled stream form the pixel buffer, with
            // zeros wherever no packet arrived.
            memoryStream.Read(imagedata, 0, dataLength);
            // Protocols.RawToBmp gets the pixel bytes with the width and height from the header.
            // Its stream is rewound before being raised as ResponseType.RAW.
            var memoryStream2 = Protocols.RawToBmp(imagedata, imagewidth, imageheight);
            memoryStream2.Position = 0;
            RaiseUdpMessageArrivedEvent(ResponseType.RAW, memoryStream2, packetTag, 0);
        }
        #endregion

        #region 接收相机图像及AF

        /// <summary>
        /// 启动监视相机
        /// </summary>
        /// <param name="imageSize">图像大小</param>
        /// <param name="timeout">取图超时设定 单位 ms</param>
        /// <returns>是否启动成功</returns>
        public bool CameraStart(Size imageSize, int timeout)//启动监控相机
        {
            // Only one receive thread may run at a time. The thread itself sets IsReceiving once
            // it starts.
            if (IsReceiving)
                return false;

            // The serial branch and the TCP branch choose different parsers, because the three
            // stream formats are read through different transports.
            if (ConnectT == ConnectType.SerialPort)
            {
                // Over serial, streaming is supported only in USB mode (ConnectMode 2). The
                // timeout is multiplied by 5 because the USB thread measures it in milliseconds,
                // not in 5 ms polls.
                if (ConnectMode == 2)
                    _imageAutoReceiveThread = new Thread(() => UsbImageAutoReceiveThread(timeout * 5))
                    { IsBackground = true, Name = "ImageReceiveThread" };
                else
                    return false;
            }
            else
            {
                // Firmware newer than V1.7.9 sends tagged RAW/MSG/END blocks and uses the new
                // parser. Older firmware sends a bare 8-byte size header.
                if (CommonUtils.CompareVersion(_SLV, "V1.7.9") == 1)
                    _imageAutoReceiveThread = new Thread(() => NewImageAutoReceiveThread(timeout))
                    { IsBackground = true, Name = "ImageReceiveThread" };
                else
                    _imageAutoReceiveThread = new Thread(() => ImageAutoReceiveThread(timeout))
                    { IsBackground = true, Name = "ImageReceiveThread" };
            }
            // The thread starts before CSMON is sent, so the first bytes of the stream are already
            // being read when they arrive.
            _imageAutoReceiveThread.Start();
            // A failed CSMON send returns false while the thread keeps polling. It ends through
            // its own timeout path, which calls CameraStop.
            if (SendCommandOnly("CSMON", "", CommendTypes.Control) < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 停止监视相机
        /// </summary>
        public void CameraStop()
        {
            // Exceptions are swallowed, because CameraStop is called both by callers and by the
            // receive threads' error paths, and neither should be stopped by a throw here.
            try
            {
                // Clearing IsReceiving first ends the receive loop and allows Control commands
                // again. The drain below then empties whatever the device sent before it stopped.
                IsReceiving = false;
                // When a receive thread calls CameraStop itself it is still alive, so CSMOFF and
                // the drain also run on that thread before it leaves its loop.
                if (_imageAutoReceiveThread != null && _imageAutoReceiveThread.IsAlive)
                {
                    SendCommandOnly("CSMOFF", "", CommendTypes.Control);
                    // The wait lets frames already in flight arrive. The loop then reads until
                    // about 40 consecutive empty polls of 1 ms each, so the next command's reply
                    // is not mixed with image bytes.
                    Thread.Sleep(160);
                    // 30000 bytes is the largest chunk read in one drain step. Larger backlogs
                    // take several reads.
                    var bytes = new byte[30000];
                    int emptyPolls = 0;
                    while (true)
                    {
                        var bytesToRead = BytesToRead();
                        if (bytesToRead <= 0)
                        {
                            Thread.Sleep(1);
                            // The post-increment compares the old count, so the loop breaks on the
                            // 42nd consecutive empty poll, about 42 ms of silence plus sleep
                            // overhead.
                            if (emptyPolls++ > 40)
                                break;
                            continue;
                        }
                        emptyPolls = 0;
                        // Each read asks for no more than BytesToRead reported, capped at the
                        // buffer size. Only the byte count matters here, so the data is discarded.
                        Readbytes(bytes, 0, bytesToRead > bytes.Length ? bytes.Length : bytesToRead, -1);
                    }
                    // The reference is cleared, so a later CameraStop on an idle link skips the
                    // CSMOFF and the drain.
                    _imageAutoReceiveThread = null;
                }
            }
            catch (Exception) { }
        }

        private void RaiseResponseArrivedEvent(ResponseType type, MemoryStream datasStream, byte[] message)
        {
            // Handlers run synchronously on the raising thread, usually a receive thread, so a
            // slow handler delays the parsing of the next frame.
            ResponseArrived?.Invoke(this, new ResponseArrivedEventArgs(type, datasStream, message));
        }

        private void RaiseResponseArrivedEvent(ResponseType type, MemoryStream datasStream, byte[] message, double imageSpeed)
        {
            ResponseArrived?.Invoke(this, new ResponseArrivedEventArgs(type, datasStream, message, imageSpeed));
        }

        private void RaiseUdpMessageArrivedEvent(ResponseType type, MemoryStream datasStream, byte[] message, double imageSpeed)
        {
            // UDP events are raised on the listener thread, except for the few that
            // StartUdpListening and DeviceConnect raise on the caller's thread.
            UdpMessageArrived?.Invoke(this, new ResponseArrivedEventArgs(type, datasStream, message, imageSpeed));
        }

        private void ImageAutoReceiveThread(int timeout)
        {

            // Legacy stream format: an 8-digit ASCII "WWWWHHHH" header, then W*H pixel bytes, then
            // a 512-byte trailer. Example: 640x480 gives 307712 bytes per frame.
            IsReceiving = true;
            // dt1 marks the end of the previous frame. The gap to the next completed frame is one
            // speed sample.
            var dt1 = DateTime.Now;         //记录时间用于计算取图速度
            // speedsarray is a ring of the last five frame intervals in milliseconds, and
            // speedindex is where the next sample goes.
            var speedsarray = new int[5];//记录最近5张取图用时用于计算取图速度
            int speedindex = 0;
            int sensorDataLength = 0;
            // imagedataLength is the W*H pixel count. dataLength adds the 512-byte trailer and
            // starts from ImageSize as set by UpdateConfig, until the first header replaces it.
            int imagedataLength = 0;
            const int appendLength = 512;               //假数据长度
            int dataLength = ImageSize.Width * ImageSize.Height + appendLength;  //图像数据长度
            // False means a format error was seen, so the next pass must resynchronise on the end
            // marker before reading a header.
            bool isFirstRead = true;               //第一次收到数据用于判断offset
            MemoryStream stream = new MemoryStream();
            bool isHead = true;                    //标志  是否取图头  
            int emptyPolls = 0;
            // retriesLeft counts socket errors tolerated before streaming stops. It is reset to 10
            // after each complete frame.
            int retriesLeft = 10;
            while (IsReceiving)
            {
                // A zero or negative byte count both count as an empty poll on this path.
                if (BytesToRead() < 1)
                {
                    emptyPolls++;
                    // timeout counts empty polls of about 5 ms, not milliseconds. Example: 200
                    // means about 1 s of silence.
                    if (emptyPolls > timeout)
                    {
                        IsReceiving = false;
                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("TimeOut to receive image data,pls check network connection"));
                        CameraStop();
                        break;
                    }
                    Thread.Sleep(5);
                    continue;
                }
                emptyPolls = 0;
                // After a format error the reader resynchronises by skipping bytes until the
                // sequence FF 03 0D 0A has been read. The bytes read are kept in the stream for
                // the error report.
                if (isFirstRead == false)//不是第一次读取图像,检查offset
                {
                    var offsetTagbuffer = new byte[] { 0xFF, 0x03, 0x0D, 0x0A };
                    int offsetRequired = 1, offsetCounter = 0; //offsetCounter错误检查用于多次读取没找到正确头后抛出异常(进入死循环)
                    byte prevByte = 0;
                    var tempBuffer = new byte[1];  //读取一个字节判断头
                    // offsetRequired rises only when the current byte equals tag[offsetRequired]
                    // and the previous byte equals tag[offsetRequired - 1]. So the loop ends right
                    // after the 0A that follows FF 03 0D.
                    while (offsetRequired < 4)
                    {
                        Readbytes(tempBuffer, 0, 1, -1);
                        if (tempBuffer[0] == offsetTagbuffer[offsetRequired] && prevByte == offsetTagbuffer[offsetRequired - 1])
                            offsetRequired++;
                        else
                            offsetRequired = 1;
                        prevByte = tempBuffer[0];
                        offsetCounter++;
                        stream.WriteByte(prevByte);
                        // The 2,000,000-byte cap stops resynchronisation from spinning forever on
                        // a stream that never contains the marker.
                        if (offsetCounter > 2000000)
                        {
                            IsReceiving = false;
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("Image Data Error"));
                            CameraStop();
                            break;
                        }
                    }
                    // The resync is finished, so the next read is a header. isHead is not changed
                    // here, so a resync in the middle of a frame goes on reading that frame's
                    // pixels.
                    isFirstRead = true;
                }
                var bytes2Read = BytesToRead();
                if (isHead)
                {
                    // A header is read only when all 8 digits are buffered, so a partial header is
                    // never consumed.
                    if (bytes2Read >= 8)
                        sensorDataLength = 8;
                    else
                    {
                        Thread.Sleep(2);
                        continue;
                    }
                }
                else
                {
                    if (bytes2Read <= 0)
                        continue;
                    // Only the bytes still missing from the frame are read, so the next frame's
                    // header is never consumed. When the frame is already full, 1 byte is read.
                    sensorDataLength = dataLength - (int)stream.Length > bytes2Read ? bytes2Read : (dataLength - (int)stream.Length > 0 ? dataLength - (int)stream.Length : 1);
                }

                var sensorData = new byte[sensorDataLength];
                try
                {
                    // The code writes only the count that Readbytes returned, so a short read
                    // simply leaves more to collect on later passes.
                    int receivedBytesLength = Readbytes(sensorData, 0, sensorData.Length, -1);
                    // The header parses as WWWWHHHH. Example: "12801024" gives 1280x1024, so
                    // dataLength is 1310720 + 512 = 1311232.
                    if (isHead && receivedBytesLength == 8)
                    {
                        string str = Encoding.ASCII.GetString(sensorData);
                        if (int.TryParse(str.Substring(0, 4), out int dimension))
                        {
                            // Each dimension must be 1..2999. A bad value raises a format error
                            // and schedules a resync.
                            if (dimension > 0 && dimension < 3000)
                            {
                                // Width is stored before the height is checked, so a bad height
                                // leaves ImageSize with the new width and the old height.
                                ImageSize.Width = dimension;
                                if (int.TryParse(str.Substring(4, 4), out dimension))
                                {
                                    if (dimension > 0 && dimension < 3000)
                                    {
                                        ImageSize.Height = dimension;
                                        imagedataLength = ImageSize.Width * ImageSize.Height;
                                        dataLength = ImageSize.Width * ImageSize.Height + appendLength;
                                        isHead = false;
                                    }
                                    else
                                    {
                                        // The message suffix names the failed field: YL is height
                                        // out of range, Y is height not numeric, XL is width out
                                        // of range, X is width not numeric.
                                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorYL"));
                                        isFirstRead = false;
                                    }
                                }
                                else
                                {
                                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorY"));
                                    isFirstRead = false;
                                }
                            }
                            else
                            {
                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorXL"));
                                isFirstRead = false;
                            }
                        }
                        else
                        {
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("old Image Format ErrorX"));
                            isFirstRead = false;
                        }
                        // Every header pass ends here, so the pixel read starts on the next pass
                        // with isHead already false.
                        continue;
                    }
                    // A read of zero bytes is treated as a closed connection and ends streaming.
                    if (receivedBytesLength == 0)
                    {
                        IsReceiving = false;
                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("DisConnected"));
                        CameraStop();
                        break;
                    }
                    stream.Write(sensorData, 0, receivedBytesLength);
                    var len = (int)stream.Length;
                    // A stream reaching 10,000,000 bytes means frame boundaries were lost, so
                    // streaming stops.
                    if (len < 10000000)
                    {
                        // Nothing is raised until the stream holds at least a whole frame plus its
                        // trailer.
                        if (len >= dataLength)
                        {
                            var spantime = DateTime.Now.Subtract(dt1);   //计算取图速度
                            double imageSpeed = 0;
                            // The interval is cut to whole milliseconds. A full frame under 1 ms
                            // stores 0 and lowers the later average's denominator.
                            speedsarray[speedindex] = (int)spantime.TotalMilliseconds;
                            if (speedindex < 4)
                                speedindex++;
                            else
                            {
                                speedindex = 0;
                                // The speed, in MB/s averaged over 5 frames, is computed on every
                                // 5th frame only; other frames report 0. Example: 307200 bytes
                                // every 100 ms gives about 2.93.
                                imageSpeed = imagedataLength * 1000d * 5d / ((speedsarray[0] + speedsarray[1] + speedsarray[2] + speedsarray[3] + speedsarray[4]) * 1024d * 1024d);
                            }
                            // dt1 is reset after every frame, including frames skipped for
                            // backlog, so skipped frames still count as intervals.
                            dt1 = DateTime.Now;
                            // A frame is decoded only when fewer than 5 frames are queued.
                            // Otherwise it is dropped to catch up, and 30 or more queued frames
                            // stop streaming.
                            if (BytesToRead() < 5 * dataLength)
                            {
                                // The pixel bytes are the first W*H bytes of the stream, and the
                                // trailer follows them.
                                var imgdata = new byte[imagedataLength];
                                stream.Position = 0;
                                stream.Read(imgdata, 0, imagedataLength);
                                var imgStream = Protocols.RawToBmp(imgdata, ImageSize.Width, ImageSize.Height);   //转换为BMP
                                imgStream.Position = 0;
                                if (len == dataLength)    //只在收到正确数据长度时才显示图像
                                {
                                    // Seeking to W*H puts the read at the start of the 512-byte
                                    // trailer.
                                    stream.Position = ImageSize.Width * ImageSize.Height;
                                    var data = new byte[appendLength];
                                    stream.Read(data, 0, appendLength);
                                    int endIndex = 0;
                                    // A trailer starting with "MSG" holds decode text ending in
                                    // 0xFF. It is sent as a barcode result only when the 0xFF
                                    // falls between offsets 13 and 510.
                                    if (data[0] == 0x4D && data[1] == 0x53 && data[2] == 0x47)
                                    {
                                        // The search for 0xFF starts right after the MSG tag at
                                        // offset 3.
                                        for (int i = 3; i < appendLength; i++)
                                        {
                                            if (data[i] == 0xFF)
                                            {
                                                endIndex = i;
                                                break;
                                            }
                                        }
                                        // An accepted trailer goes out as BarCodeImage with all
                                        // 512 bytes as the message. Subscribers must find the 0xFF
                                        // end themselves.
                                        if (endIndex >= 13 && endIndex < 511)
                                            RaiseResponseArrivedEvent(ResponseType.BarCodeImage, imgStream, data, imageSpeed);
                                        else
                                            RaiseResponseArrivedEvent(ResponseType.Image, imgStream, new byte[] { 0x15 }, imageSpeed);
                                    }
                                    else
                                        RaiseResponseArrivedEvent(ResponseType.Image, imgStream, new byte[] { 0x15 }, imageSpeed);
                                    // Each trailer must end in LF (10). If it does not, the frames
                                    // are misaligned and a resync is triggered before the next
                                    // header.
                                    if (data[appendLength - 1] != 10 && isFirstRead)
                                    {
                                        isFirstRead = false;
                                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("Image Data Error"));
                                    }
                                }
                                else if (stream.Length > dataLength)
                                {
                                    // More bytes than dataLength means the frame boundary was
                                    // missed, so a resync is scheduled and the frame is not shown.
                                    isFirstRead = false;
                                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("Image Data Out Error"));
                                }
                            }
                            //判断图像超速
                            else
                            {
                                if (BytesToRead() > dataLength * 30)
                                {
                                    IsReceiving = false;
                                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("Data volume exceeds processing capacity;may be other programs using a lot of CPU resources."));
                                    CameraStop();
                                }
                            }
                            // A new stream per frame leaves earlier streams untouched, which
                            // matters because some were handed to subscribers in error events.
                            stream = new MemoryStream();
                            isHead = true;
                            len = 0;
                            retriesLeft = 10;
                        }
                    }
                    else
                    {
                        IsReceiving = false;
                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("Data Length > 10M"));
                        CameraStop();
                        break;
                    }
                }
                catch (InvalidOperationException)
                {
                    // InvalidOperationException stops streaming at once, with no retries.
                    IsReceiving = false;
                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("InvalidOperationException"));
                    CameraStop();
                    break;
                }
                catch (SocketException)
                {
                    // Each socket error is reported with whatever part of the frame has been
                    // collected so far.
                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, stream, System.Text.Encoding.ASCII.GetBytes("SocketException"));
                    // Up to 10 socket errors in a row are tolerated. The counter is reset after
                    // every complete frame.
                    if (retriesLeft-- > 0)
                        continue;
                    IsReceiving = false;
                    CameraStop();
                    break;
                }
            }
        }

        /// <summary>
        /// Tagged stream format: an 11-byte ASCII header made of a 3-char tag plus 8 digits. RAW
        /// gives width and height and is followed by W*H + 512 bytes; MSG gives a byte count; END
        /// stops streaming.
        /// </summary>
        private void NewImageAutoReceiveThread(int timeout)
        {
            IsReceiving = true;
            var dt1 = DateTime.Now;         //记录时间用于计算取图速度
            var speedsarray = new int[5];//记录最近5张取图用时用于计算取图速度
            int speedindex = 0;
            //每帧固定长度512个字符串末尾固定为LF
            MemoryStream memoryStream1 = new MemoryStream(), memoryStream2 = new MemoryStream();
            var sensorData = new byte[0];
            // Holds the trailer of the last complete RAW frame, which is the message raised with
            // that image. The END branch also uses its length as the count already read.
            var lastReceiveMessageLast512Bytes = new byte[0];
            int emptyPolls = 0;
            int retriesLeft = 10;
            // False means the next pass must resynchronise on FF 03 0D 0A before reading a header.
            bool copyoffset = true;
            int dimension;
            bool ishead = true;
            string tagstr = string.Empty;
            // dataLengthAll is the byte count the current block needs, whatever the tag: W*H + 512
            // for RAW, or the header's count for MSG and END.
            int imagedataLength = 0, messageDataLength = 0, dataLengthAll = 0, rawLength = 0;
            while (IsReceiving)
            {
                if (BytesToRead() < 1)
                {
                    // The sleep comes before the counting, so each empty poll costs about 5 ms.
                    Thread.Sleep(5);
                    // When the poll count reaches timeout it is no longer incremented. Each
                    // further empty poll uses one of 10 retries, so the total wait is timeout + 10
                    // polls of about 5 ms.
                    if (emptyPolls == timeout)
                    {
                        if (retriesLeft-- <= 0)
                        {
                            IsReceiving = false;
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.ASCII.GetBytes("TimeOut"));
                            CameraStop();
                            break;
                        }
                    }
                    else
                        emptyPolls++;
                    continue;
                }
                emptyPolls = 0;
                if (copyoffset == false)
                {
                    var offsetTagbuffer = new byte[] { 0xFF, 0x03, 0x0D, 0x0A };
                    int offsetRequired = 1, offsetCounter = 0; //offsetCounter错误检查用于多次读取没找到正确头后抛出异常(进入死循环)
                    byte prevByte = 0;
                    while (offsetRequired < 4)
                    {
                        var bytes = new byte[1];  //读取一个字节判断头
                        // A failed 1-byte read counts as a mismatch, so the marker search
                        // continues, and a stopped receive ends it.
                        if (Readbytes(bytes, 0, 1, -1) == 1 && bytes[0] == offsetTagbuffer[offsetRequired] && prevByte == offsetTagbuffer[offsetRequired - 1])
                            offsetRequired++;
                        else
                        {
                            offsetRequired = 1;
                            // A stopped receive ends the resync. The check runs only on
                            // mismatches, and the code that follows then skips to the loop
                            // condition.
                            if (IsReceiving == false)
                                break;
                        }
                        prevByte = bytes[0];
                        offsetCounter++;
                        if (offsetCounter > 2000000)
                        {
                            IsReceiving = false;
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), System.Text.Encoding.ASCII.GetBytes("Image Data Error"));
                            CameraStop();
                            break;
                        }

                    }
                    copyoffset = true;
                    if (IsReceiving == false)
                        continue;
                }
                var length = BytesToRead();
                int size2Read = 0;
                if (ishead)
                {
                    // A header is consumed only when all 11 bytes are buffered.
                    if (length < 11)
                    {
                        //读取数据不足11个字节
                        Thread.Sleep(2);
                        continue;
                    }
                    size2Read = 11;
                }
                else
                {
                    if (length <= 0)
                        continue;
                    // The amount to read depends on the tag of the last header. Reading no more
                    // than is missing keeps the next header in the buffer.
                    switch (tagstr)
                    {
                        case "RAW":
                            size2Read = dataLengthAll - (int)memoryStream1.Length > length ? length : (dataLengthAll - (int)memoryStream1.Length > 0 ? dataLengthAll - (int)memoryStream1.Length : 1);
                            break;
                        case "MSG":
                            // Example: a 100-byte MSG with 40 bytes collected and 200 buffered
                            // reads 60, leaving the other 140 for the next header.
                            size2Read = dataLengthAll - memoryStream2.Length > length ? length : (dataLengthAll - memoryStream2.Length > 0 ? dataLengthAll - (int)memoryStream2.Length : 1);
                            break;
                        case "END":
                            size2Read = dataLengthAll - lastReceiveMessageLast512Bytes.Length > length ? length : (dataLengthAll - lastReceiveMessageLast512Bytes.Length > 0 ? dataLengthAll - lastReceiveMessageLast512Bytes.Length : 1);
                            break;
                        default:
                            // A tag not handled here schedules a resync without reading, so the
                            // buffered bytes are scanned for the end marker.
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.ASCII.GetBytes("SartTag Error 1"));
                            copyoffset = false;
                            continue;

                    }
                }
                try
                {
                    var sensorData1 = new byte[size2Read];
                    int receiveBytes = Readbytes(sensorData1, 0, sensorData1.Length, -1);
                    // The single & evaluates both sides. The header branch runs only when all 11
                    // bytes were read while a header was expected.
                    if (receiveBytes == 11 & ishead)
                    {
                        string str = Encoding.ASCII.GetString(sensorData1);
                        tagstr = str.Substring(0, 3);
                        var sizestr = str.Substring(3);
                        switch (tagstr)
                        {
                            case "RAW":
                                if (int.TryParse(sizestr.Substring(0, 4), out dimension))
                                {
                                    if (dimension > 0 && dimension < 3000)
                                    {
                                        int imageWidth = dimension;
                                        if (int.TryParse(sizestr.Substring(4, 4), out dimension))
                                        {
                                            if (dimension > 0 && dimension < 3000)
                                            {
                                                // Both dimensions are checked before ImageSize
                                                // changes, so a bad header leaves the old size
                                                // intact.
                                                ImageSize.Height = dimension;
                                                ImageSize.Width = imageWidth;
                                                imagedataLength = ImageSize.Width * ImageSize.Height;
                                                // Example: a header "RAW06400480" expects 307200
                                                // pixel bytes plus the 512-byte trailer, 307712 in
                                                // all.
                                                dataLengthAll = ImageSize.Width * ImageSize.Height + 512;
                                                ishead = false;
                                            }
                                            else
                                            {
                                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorYL"));
                                                copyoffset = false;
                                            }
                                        }
                                        else
                                        {
                                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorY"));
                                            copyoffset = false;
                                        }
                                    }
                                    else
                                    {
                                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorXL"));
                                        copyoffset = false;
                                    }
                                }
                                else
                                {
                                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorX"));
                                    copyoffset = false;
                                }
                                break;
                            case "MSG":
                            case "END":
                                // MSG and END lengths are parsed after removing leading zeros. An
                                // all-zero field becomes empty, fails to parse and is reported as
                                // a length error.
                                if (int.TryParse(sizestr.TrimStart('0'), out messageDataLength))
                                {
                                    dataLengthAll = messageDataLength;
                                    ishead = false;
                                }
                                else
                                {
                                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("msg length Error"));
                                    copyoffset = false;
                                }
                                break;
                            default:
                                // An unknown tag zeroes the expected length and schedules a
                                // resync.
                                dataLengthAll = 0;
                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("SartTag Error 2"));
                                copyoffset = false;
                                break;
                        }

                        continue;
                    }
                    // Zero bytes from a read is treated as a disconnect and ends streaming.
                    if (receiveBytes == 0)
                    {
                        IsReceiving = false;
                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("DisConnected"));
                        CameraStop();
                        break;
                    }
                    switch (tagstr)
                    {
                        case "RAW":
                            memoryStream1.Write(sensorData1, 0, receiveBytes);
                            rawLength = (int)memoryStream1.Length;
                            if (rawLength < 10000000)
                            {
                                // Below the full length the loop goes back for more bytes without
                                // reaching the buffer reset at the end of the try block.
                                if (rawLength >= dataLengthAll)
                                {
                                    var spantime = DateTime.Now.Subtract(dt1);   //计算取图速度
                                    double imageSpeed = 0;
                                    speedsarray[speedindex] = (int)spantime.TotalMilliseconds;
                                    if (speedindex < 4)
                                        speedindex++;
                                    else
                                    {
                                        speedindex = 0;
                                        imageSpeed = imagedataLength * 1000d * 5d / ((speedsarray[0] + speedsarray[1] + speedsarray[2] + speedsarray[3] + speedsarray[4]) * 1024d * 1024d);
                                    }
                                    dt1 = DateTime.Now;
                                    // Here frames are decoded while fewer than 10 frames are
                                    // queued. Above that they are skipped, and more than 50 stops
                                    // streaming.
                                    if (BytesToRead() < 10 * dataLengthAll)
                                    {
                                        memoryStream1.Position = 0;
                                        var Image_tmp_data = new byte[imagedataLength];
                                        memoryStream1.Read(Image_tmp_data, 0, imagedataLength);
                                        var imagestrem = Protocols.RawToBmp(Image_tmp_data, ImageSize.Width, ImageSize.Height);
                                        imagestrem.Position = 0;
                                        if (rawLength == dataLengthAll)    //只在收到正确数据长度时才显示图像
                                        {
                                            memoryStream1.Position = ImageSize.Width * ImageSize.Height;
                                            lastReceiveMessageLast512Bytes = new byte[512];
                                            memoryStream1.Read(lastReceiveMessageLast512Bytes, 0, lastReceiveMessageLast512Bytes.Length);

                                            // The full 512-byte trailer is the message of the RAW
                                            // event, so subscribers can read any decode text in
                                            // it.
                                            RaiseResponseArrivedEvent(ResponseType.RAW, imagestrem, lastReceiveMessageLast512Bytes, imageSpeed);
                                            // A trailer that does not end in LF (10) means the
                                            // frames are misaligned, so a resync runs before the
                                            // next header.
                                            if (lastReceiveMessageLast512Bytes[511] != 10 && copyoffset)
                                            {
                                                copyoffset = false;
                                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Data Error"));
                                            }

                                        }
                                        else if (memoryStream1.Length > dataLengthAll)
                                        {
                                            copyoffset = false;
                                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Data Out Error"));
                                        }
                                    }
                                    //判断图像超速
                                    else
                                    {
                                        if (BytesToRead() > dataLengthAll * 50)
                                        {
                                            IsReceiving = false;
                                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Data volume exceeds processing capacity "));
                                            CameraStop();
                                        }
                                    }
                                }
                                else
                                    continue;
                                break;
                            }
                            else
                            {
                                IsReceiving = false;
                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Data Length > 10M"));
                                CameraStop();
                                break;
                            }
                        case "MSG":
                            memoryStream2.Write(sensorData1, 0, receiveBytes);
                            // MSG keeps reading until the collected length reaches the count from
                            // its header.
                            if (memoryStream2.Length < dataLengthAll)
                                continue;
                            else
                            {
                                // Only an exact length is raised. An overshoot is dropped without
                                // an event.
                                if (dataLengthAll == (int)memoryStream2.Length)
                                {
                                    memoryStream2.Seek(0, SeekOrigin.Begin);
                                    sensorData = new byte[dataLengthAll];
                                    memoryStream2.Read(sensorData, 0, dataLengthAll);
                                    // The payload is the event's message bytes. The data stream is
                                    // memoryStream1, which the MSG path never writes, so it is
                                    // empty.
                                    RaiseResponseArrivedEvent(ResponseType.Message, memoryStream1, sensorData);
                                }
                                break;
                            }
                        case "END":
                            {
                                // END stops streaming and passes the trailer of the last RAW
                                // frame. By this point that trailer has been reset to empty by the
                                // cleanup below.
                                IsReceiving = false;
                                RaiseResponseArrivedEvent(ResponseType.END, memoryStream1, lastReceiveMessageLast512Bytes);
                                CameraStop();
                                break;
                            }
                        default:
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("SartTag Error"));
                            copyoffset = false;
                            break;
                    }
                    // Every completed block, including an error, resets the per-block buffers and
                    // goes back to reading an 11-byte header.
                    memoryStream1 = new MemoryStream();
                    // The reset runs after every block except the RAW and MSG paths that jumped
                    // back with continue for more bytes.
                    memoryStream2 = new MemoryStream();
                    sensorData = new byte[0];
                    lastReceiveMessageLast512Bytes = new byte[0];
                    ishead = true;
                    retriesLeft = 10;
                }
                catch (InvalidOperationException)
                {
                    IsReceiving = false;
                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("InvalidOperationException"));
                    CameraStop();
                    break;
                }
                catch (SocketException)
                {
                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("SocketException"));
                    if (retriesLeft-- > 0)
                        continue;
                    IsReceiving = false;
                    CameraStop();
                    break;
                }
            }
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 读取device SN
        /// </summary>
        /// <returns></returns>
        public string ReadDeviceSn()
        {
            // This is a reduced connect that only reads the device type and serial number. It does
            // not load the config file, so ImageSize and the trigger strings are left unchanged.
            State = ConnectionState.Connecting;
            ConnectParameters = new Connector(0, 0, StopBits.One, Parity.None, "0.0.0.0", "0.0.0.0");
            // INFTYP is a Read command. On success Value is its 8-character field with the padding
            // bytes removed.
            CommendResponse response = SendCommand("INFTYP", CommendTypes.Read);
            String sn = string.Empty;
            if (response.Result == 1)
            {
                Name = response.Value;
                // Connected is set before StrToEnum, which may itself send INFFMW for ECS names
                // through SendCommand.
                State = ConnectionState.Connected;
                DeviceN = StrToEnum(Name);//解析strType获取设备类型枚举类型
                // ReadSerialNumber returns the receive result. 0 or less leaves the placeholder 无.
                if (ReadSerialNumber(out sn) <= 0)
                    sn = "无";
            }
            return sn;
        }

        /// <summary>
        /// This is the USB variant of the tagged parser. A negative BytesToRead means the USB link
        /// is gone, and timeout here is in milliseconds of silence.
        /// </summary>
        private void UsbImageAutoReceiveThread(int timeout)
        {
            IsReceiving = true;
            var dt1 = DateTime.Now;         //记录时间用于计算取图速度
            var speedsarray = new int[5];//记录最近5张取图用时用于计算取图速度
            int speedindex = 0;
            //每帧固定长度512个字符串末尾固定为LF
            MemoryStream memoryStream1 = new MemoryStream(), memoryStream2 = new MemoryStream();
            // memoryStream collects the bytes skipped during a resync, so the error event can show
            // them.
            MemoryStream memoryStream;
            int bytesToRead;
            var sensorData = new byte[0];
            var lastReceiveMessageLast512Bytes = new byte[0];
            bool copyoffset = true;
            int retriesLeft = 10;
            int dimension;
            bool ishead = true;
            string tagstr = string.Empty;
            int imagedataLength = 0, messageDataLength = 0, dataLengthAll = 0, rawLength = 0;
            // readDataStartDate is the time of the last poll that found data. Silence is measured
            // from it.
            DateTime readDataStartDate = DateTime.Now;
            // slowSpeedCount counts slow 5-frame averages in a row. startcheckspeed, once set,
            // removes the 1 ms idle sleep.
            int slowSpeedCount = 0;
            bool startcheckspeed = false;
            while (IsReceiving)
            {
                bytesToRead = BytesToRead();
                if (bytesToRead < 1)
                {
                    if (bytesToRead < 0)
                    {
                        IsReceiving = false;
                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, Encoding.ASCII.GetBytes($"USB LOST,Pls Restart Device and Reconnect"));
                        CameraStop();
                        return;
                    }
                    // Once timeout ms of silence have passed, the sleep is skipped and each empty
                    // poll spends one retry, so the stop follows within a few more polls.
                    if (DateTime.Now.Subtract(readDataStartDate).TotalMilliseconds > timeout)
                    {
                        if (retriesLeft-- <= 0)
                        {
                            IsReceiving = false;
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), System.Text.Encoding.ASCII.GetBytes("TimeOut"));
                            CameraStop();
                            return;
                        }
                    }
                    else if (startcheckspeed == false)
                        Thread.Sleep(1);
                    continue;
                }
                readDataStartDate = DateTime.Now;
                if (copyoffset == false)
                {
                    memoryStream = new MemoryStream();
                    var offsetTagbuffer = new byte[] { 0xFF, 0x03, 0x0D, 0x0A };
                    int offsetRequired = 1, offsetCounter = 0; //offsetCounter错误检查用于多次读取没找到正确头后抛出异常(进入死循环)
                    byte prevByte = 0;
                    int data; int failedReads = 0;
                    // Resync reads single bytes with an infinite timeout. More than 9 failed reads
                    // end streaming.
                    _serSystem.SetTimeOut(-1);
                    while (offsetRequired < 4)
                    {
                        // ReadByte is called on the serial helper directly, because this thread
                        // runs only for serial links in USB mode. A negative value is a failed
                        // read.
                        data = _serSystem.ReadByte();
                        if (data < 0)
                        {
                            failedReads++;
                            if (failedReads > 9)
                            {
                                IsReceiving = false;
                                CameraStop();
                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes($"Image Data Error,Receive TimeOut"));
                                break;
                            }
                            // Failed reads neither count toward the 2,000,000 cap nor go into the
                            // skip buffer.
                            continue;
                        }
                        if (data == offsetTagbuffer[offsetRequired] && prevByte == offsetTagbuffer[offsetRequired - 1])
                            offsetRequired++;
                        else
                        {
                            offsetRequired = 1;
                            if (IsReceiving == false)
                                break;
                        }
                        prevByte = (byte)data;
                        offsetCounter++;
                        memoryStream.WriteByte(prevByte);
                        if (offsetCounter > 2000000)
                        {
                            IsReceiving = false;
                            CameraStop();
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream, Encoding.ASCII.GetBytes($"Image Data Error,Up To 2 000 000"));
                            break;
                        }
                    }
                    // A stopped receive leaves the outer loop here instead of going on to a header
                    // read.
                    if (IsReceiving == false)
                        break;
                    copyoffset = true;
                }
                // The count is polled again after a resync, because the resync consumed bytes.
                bytesToRead = BytesToRead();
                int size2Read = 0;
                if (ishead)
                {
                    if (bytesToRead < 11)
                    {
                        //读取数据不足11个字节
                        if (bytesToRead < 0)
                        {
                            IsReceiving = false;
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, Encoding.ASCII.GetBytes($"USB LOST"));
                            CameraStop();
                            return;
                        }
                        Thread.Sleep(2);
                        continue;
                    }
                    size2Read = 11;
                }
                else if (bytesToRead > 0)
                {
                    switch (tagstr)
                    {
                        case "RAW":
                            size2Read = dataLengthAll - (int)memoryStream1.Length > bytesToRead ? bytesToRead : (dataLengthAll - (int)memoryStream1.Length > 0 ? dataLengthAll - (int)memoryStream1.Length : 1);
                            break;
                        case "MSG":
                            size2Read = dataLengthAll - memoryStream2.Length > bytesToRead ? bytesToRead : (dataLengthAll - memoryStream2.Length > 0 ? dataLengthAll - (int)memoryStream2.Length : 1);
                            break;
                        case "END":
                            size2Read = dataLengthAll - lastReceiveMessageLast512Bytes.Length > bytesToRead ? bytesToRead : (dataLengthAll - lastReceiveMessageLast512Bytes.Length > 0 ? dataLengthAll - lastReceiveMessageLast512Bytes.Length : 1);
                            break;
                        default:
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, new MemoryStream(), Encoding.ASCII.GetBytes("SartTag Error 1"));
                            copyoffset = false;
                            continue;
                    }
                }
                else
                {
                    // A negative count while a block is open means the USB link is gone. Zero
                    // simply polls again.
                    if (bytesToRead < 0)
                    {
                        IsReceiving = false;
                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, Encoding.ASCII.GetBytes($"USB LOST"));
                        CameraStop();
                        return;
                    }
                    else
                        continue;
                }
                try
                {
                    var sensorData1 = new byte[size2Read];
                    int receiveBytes = Readbytes(sensorData1, 0, sensorData1.Length, -1);
                    if (receiveBytes == 11 & ishead)
                    {
                        var sensorstr = Encoding.ASCII.GetString(sensorData1);
                        tagstr = sensorstr.Substring(0, 3);
                        var sizestr = sensorstr.Substring(3);
                        switch (tagstr)
                        {
                            case "RAW":
                                if (int.TryParse(sizestr.Substring(0, 4), out dimension))
                                {
                                    if (dimension > 0 && dimension < 3000)
                                    {
                                        int imageWidth = dimension;
                                        if (int.TryParse(sizestr.Substring(4, 4), out dimension))
                                        {
                                            if (dimension > 0 && dimension < 3000)
                                            {
                                                ImageSize.Height = dimension;
                                                ImageSize.Width = imageWidth;
                                                imagedataLength = ImageSize.Width * ImageSize.Height;
                                                dataLengthAll = ImageSize.Width * ImageSize.Height + 512;
                                                ishead = false;
                                            }
                                            else
                                            {
                                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorYL"));
                                                copyoffset = false;
                                            }
                                        }
                                        else
                                        {
                                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorY"));
                                            copyoffset = false;
                                        }
                                    }
                                    else
                                    {
                                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorXL"));
                                        copyoffset = false;
                                    }
                                }
                                else
                                {
                                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Format ErrorX"));
                                    copyoffset = false;
                                }
                                break;
                            case "MSG":
                            case "END":
                                if (int.TryParse(sizestr.TrimStart('0'), out messageDataLength))
                                {
                                    dataLengthAll = messageDataLength;
                                    ishead = false;
                                }
                                else
                                {
                                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("msg length Error"));
                                    copyoffset = false;
                                }
                                break;
                            default:
                                dataLengthAll = 0;
                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("SartTag Error 2"));
                                copyoffset = false;
                                break;
                        }

                        continue;
                    }
                    if (receiveBytes == 0)
                    {
                        IsReceiving = false;
                        RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("DisConnected"));
                        CameraStop();
                        break;
                    }
                    switch (tagstr)
                    {
                        case "RAW":
                            memoryStream1.Write(sensorData1, 0, receiveBytes);
                            rawLength = (int)memoryStream1.Length;
                            if (rawLength < 10000000)
                            {
                                if (rawLength >= dataLengthAll)
                                {
                                    var spantime = DateTime.Now.Subtract(dt1);   //计算取图速度
                                    double imageSpeed = 0;
                                    speedsarray[speedindex] = (int)spantime.TotalMilliseconds;
                                    if (speedindex < 4)
                                        speedindex++;
                                    else
                                    {
                                        speedindex = 0;
                                        // Example: a 1024x800 image every 900 ms gives
                                        // 819200*1000*5/(4500*1048576), about 0.87, which counts
                                        // as slow.
                                        imageSpeed = imagedataLength * 1000d * 5d / ((speedsarray[0] + speedsarray[1] + speedsarray[2] + speedsarray[3] + speedsarray[4]) * 1024d * 1024d);
                                        // After more than 5 consecutive 5-frame averages below 1
                                        // MB/s, the idle sleep above is turned off for the rest of
                                        // the session.
                                        if(startcheckspeed==false)
                                        {
                                            if(imageSpeed<1)
                                            {
                                                slowSpeedCount++;
                                                if(slowSpeedCount>5)
                                                    startcheckspeed = true;

                                            }
                                            else
                                                slowSpeedCount = 0;
                                        }
                                    }
                                    dt1 = DateTime.Now;
                                    // The same limits as the TCP tagged parser apply: decode below
                                    // 10 queued frames, and stop above 50.
                                    if (BytesToRead() < 10 * dataLengthAll)
                                    {
                                        memoryStream1.Position = 0;
                                        var Image_tmp_data = new byte[imagedataLength];
                                        memoryStream1.Read(Image_tmp_data, 0, imagedataLength);
                                        var imagestrem = Protocols.RawToBmp(Image_tmp_data, ImageSize.Width, ImageSize.Height);
                                        imagestrem.Position = 0;
                                        if (rawLength == dataLengthAll)    //只在收到正确数据长度时才显示图像
                                        {
                                            memoryStream1.Position = ImageSize.Width * ImageSize.Height;
                                            lastReceiveMessageLast512Bytes = new byte[512];
                                            memoryStream1.Read(lastReceiveMessageLast512Bytes, 0, lastReceiveMessageLast512Bytes.Length);

                                            RaiseResponseArrivedEvent(ResponseType.RAW, imagestrem, lastReceiveMessageLast512Bytes, imageSpeed);
                                            if (lastReceiveMessageLast512Bytes[511] != 10 && copyoffset)
                                            {
                                                copyoffset = false;
                                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Data Error"));
                                            }

                                        }
                                        else if (memoryStream1.Length > dataLengthAll)
                                        {
                                            copyoffset = false;
                                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Image Data Out Error"));
                                        }
                                    }
                                    //判断图像超速
                                    else
                                    {
                                        if (BytesToRead() > dataLengthAll * 50)
                                        {
                                            IsReceiving = false;
                                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Data volume exceeds processing capacity "));
                                            CameraStop();
                                        }
                                    }
                                }
                                else
                                    continue;
                                break;
                            }
                            else
                            {
                                IsReceiving = false;
                                RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("Data Length > 10M"));
                                CameraStop();
                                break;
                            }
                        case "MSG":
                            memoryStream2.Write(sensorData1, 0, receiveBytes);
                            if (memoryStream2.Length < dataLengthAll)
                                continue;
                            else
                            {
                                if (dataLengthAll == (int)memoryStream2.Length)
                                {
                                    memoryStream2.Seek(0, SeekOrigin.Begin);
                                    sensorData = new byte[dataLengthAll];
                                    memoryStream2.Read(sensorData, 0, dataLengthAll);
                                    RaiseResponseArrivedEvent(ResponseType.Message, memoryStream1, sensorData);
                                }
                                break;
                            }
                        case "END":
                            {
                                IsReceiving = false;
                                RaiseResponseArrivedEvent(ResponseType.END, memoryStream1, lastReceiveMessageLast512Bytes);
                                CameraStop();
                                break;
                            }
                        default:
                            RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("SartTag Error"));
                            copyoffset = false;
                            break;
                    }
                    memoryStream1 = new MemoryStream();
                    memoryStream2 = new MemoryStream();
                    sensorData = new byte[0];
                    lastReceiveMessageLast512Bytes = new byte[0];
                    ishead = true;
                    retriesLeft = 10;
                }
                catch (InvalidOperationException)
                {
                    IsReceiving = false;
                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("InvalidOperationException"));
                    CameraStop();
                    break;
                }
                catch (SocketException)
                {
                    RaiseResponseArrivedEvent(ResponseType.ErrorMessage, memoryStream1, System.Text.Encoding.ASCII.GetBytes("SocketException"));
                    if (retriesLeft-- > 0)
                        continue;
                    IsReceiving = false;
                    CameraStop();
                    break;
                }
            }
        }

        /// <summary>
        /// 开始自动对焦
        /// </summary>
        /// <param name="timeout">超时时间</param>
        /// <param name="infoStr">返回的信息</param>
        /// <returns>开始成功</returns>
        public bool AutoFocusStart(int timeout, out string infoStr)
        {
            // Auto sends AFSON and waits for an ACK payload. infoStr carries its text or a failure
            // message.
            var answer = Auto("AFSON", timeout, out infoStr);
            // A failed or rejected start is followed by an explicit stop, so the device is not
            // left in autofocus mode.
            if (!answer) AutoFocusStop();
            return answer;
        }

        /// <summary>
        /// 结束自动聚焦
        /// </summary>
        public void AutoFocusStop()
        {
            // The stop is skipped while disconnected or streaming, so a start that failed for
            // those reasons sends nothing further.
            if (State != ConnectionState.Disconnected && !IsReceiving)
                SendCommandOnly("AFSOFF", "", CommendTypes.Control);
        }

        /// <summary>
        /// 开始自动设定
        /// </summary>
        /// <param name="timeout">超时时间</param>
        /// <returns>开始成功</returns>
        public bool AutoSetPara(int timeout)
        {
            // The device's payload text is discarded, and only the success flag is returned.
            var answer = Auto("AUTON", timeout, out string info);
            if (!answer) AutoSetParaStop();
            return answer;
        }

        /// <summary>
        /// 结束自动设定
        /// </summary>
        public void AutoSetParaStop()
        {
            if (State != ConnectionState.Disconnected && !IsReceiving)
                SendCommandOnly("AUTOFF", "", CommendTypes.Control);
        }

        /// <summary>
        /// 发送触发信号为ON
        /// </summary>
        public void SendTriggerON()
        {
            // Trigger strings go out unframed through Sendbytes, with no CreateCmd framing and no
            // device address.
            if (State != ConnectionState.Disconnected && !IsReceiving)
                Sendbytes(m_TON);
        }

        /// <summary>
        /// 发送触发信号为OFF
        /// </summary>
        public void SendTriggerOFF()
        {
            if (State != ConnectionState.Disconnected && !IsReceiving)
                Sendbytes(m_TOFF);
        }


        /// <summary>
        /// Firmware更新
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="info">传输信息</param>
        /// <returns>更新结果</returns>
        public bool FirmwareUpdate(string path, ref string info)
        {
            if (State != ConnectionState.Disconnected && !IsReceiving)
            {
                // Stale input is cleared first so the ACK for ROM is not confused with earlier
                // bytes. The transfer itself sets IsReceiving, which blocks other commands.
                DiscordInbuffer();
                // ROM is framed as a Download command. FileTran runs only when its send returned a
                // positive count, and it gets ProcessIncreased to report progress.
                var answer = SendCommandOnly("ROM", "", CommendTypes.Download);
                if (answer > 0)//回复ACK
                    return FileTran(path, ref info);
                else//没收到ACK
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 更新配置
        /// </summary>
        public bool UpdateConfig()
        {
            // A table loaded recently is reused: within 2 s on serial and 200 ms otherwise. This
            // avoids resending SFL on rapid reconnects.
            if (ConfigParameters.MTable != null && ConfigParameters.MTable.Columns.Count > 0)
            {
                // ConnectMode, not ConnectT, chooses the window, so a serial link in USB mode (2)
                // gets the 200 ms window. Example: on plain serial a second call 1.5 s after a
                // success returns true without any traffic.
                if (ConnectMode == 0 && DateTime.Now.Subtract(lastConfigUpdateTime).TotalMilliseconds < 2000)
                    return true;
                else if (DateTime.Now.Subtract(lastConfigUpdateTime).TotalMilliseconds < 200)
                    return true;

            }
            // The table is cleared before the request, so a failed read leaves an empty config
            // rather than a stale one.
            ConfigParameters = new ConfigFile(new DataTable(), new List<string>(), new Dictionary<int, string>());
            // SFL is a Get, so its reply goes to the Get reader of either transport. Over TCP that
            // reader takes no timeout argument.
            CommendResponse response = SendCommand("SFL", CommendTypes.Get);
            // ConfigFile fills MTable and DList. A parse error there is only logged, which leaves
            // the empty table that the row check below rejects.
            if (response.Result > 0)
                ConfigFile(response.Value);
            else
            {
                if (response.Result == -1)
                    m_Message += "\nRead Config File Fail,No any answer,Pls Check whether the connection interface is normal";
                else
                    m_Message += "\nRead Config File Fail,Result=" + response.Result + "\n" + response.Value;
                return false;
            }
            // An empty table fails the update even when the device answered.
            if (ConfigParameters.MTable.Rows.Count > 0)
            {
                var tptable = ConfigParameters.MTable;
                try
                {
                    // Name comes from INFTYP. StrToEnum may shorten it to four characters for
                    // FV5…E models.
                    Name = CommonUtils.GetTableResult(tptable, "INFTYP", "Value");
                    DeviceN = StrToEnum(Name);//解析strType获取设备类型枚举类型
                    ShowName = CommonUtils.GetTableResult(tptable, "INFNAM", "Value");
                    _SLV = CommonUtils.GetTableResult(tptable, "INFSLV", "Value");
                    // Control-type devices keep their current trigger strings, whatever the table
                    // holds.
                    switch (DeviceN)
                    {
                        case DeviceNames.Control:
                        case DeviceNames.Control_O:
                        case DeviceNames.Control_S: break;
                        default:
                            // The trigger strings are stored in the table as hex after a 2-char
                            // prefix. The INS* tags take precedence over the EDT* tags when
                            // present.
                            if (string.IsNullOrEmpty(CommonUtils.GetTableResult(tptable, "INSTRI", "Value")))
                            {
                                // A missing tag gives an empty string, whose Substring(2) throws,
                                // and the catch then fails the update. HexToStr decodes the rest
                                // as two hex digits per character.
                                m_TON = CommonUtils.HexToStr(CommonUtils.GetTableResult(tptable, "EDTTRI", "Value").Substring(2));
                                m_TOFF = CommonUtils.HexToStr(CommonUtils.GetTableResult(tptable, "EDTUTR", "Value").Substring(2));
                            }
                            else
                            {
                                m_TON = CommonUtils.HexToStr(CommonUtils.GetTableResult(tptable, "INSTRI", "Value").Substring(2));
                                m_TOFF = CommonUtils.HexToStr(CommonUtils.GetTableResult(tptable, "INSUTR", "Value").Substring(2));
                            }
                            break;
                    }
                    // DEC tags take precedence over OPT tags. The value must be "1" or "0";
                    // anything else makes the update return false.
                    string wideSetStatus = string.Empty;
                    if (string.IsNullOrEmpty(CommonUtils.GetTableResult(tptable, "DECWDE", "Value")))
                        wideSetStatus = CommonUtils.GetTableResult(tptable, "OPTWDE", "Value");
                    else
                        wideSetStatus = CommonUtils.GetTableResult(tptable, "DECWDE", "Value");
                    // With the window enabled, the image size is the window span rounded down to a
                    // multiple of 8. Example: left 0 and right 645 give (646 / 8) * 8 = 640.
                    if (wideSetStatus == "1")
                    {
                        string left = string.Empty, right = string.Empty, top = string.Empty, bottom = string.Empty;
                        if (string.IsNullOrEmpty(CommonUtils.GetTableResult(tptable, "DECWHL", "Value")))
                        {
                            if (string.IsNullOrEmpty(CommonUtils.GetTableResult(tptable, "OPTWHL", "Value")))
                            {
                                top = CommonUtils.GetTableResult(tptable, "DECWDT", "Value");
                                bottom = CommonUtils.GetTableResult(tptable, "DECWDB", "Value");
                                left = CommonUtils.GetTableResult(tptable, "DECWDL", "Value");
                                right = CommonUtils.GetTableResult(tptable, "DECWDR", "Value");
                            }
                            else
                            {
                                // A combined tag holds two 4-digit values, "llllrrrr" for
                                // horizontal or "ttttbbbb" for vertical.
                                var hl = CommonUtils.GetTableResult(tptable, "OPTWHL", "Value");
                                // Example: an OPTWHL of "00000645" gives left "0000" and right
                                // "0645".
                                left = hl.Substring(0, 4);
                                right = hl.Substring(4, 4);
                                var vl = CommonUtils.GetTableResult(tptable, "OPTWVL", "Value");
                                top = vl.Substring(0, 4);
                                bottom = vl.Substring(4, 4);
                            }
                        }
                        else
                        {
                            var hl = CommonUtils.GetTableResult(tptable, "DECWHL", "Value");
                            left = hl.Substring(0, 4);
                            right = hl.Substring(4, 4);
                            var vl = CommonUtils.GetTableResult(tptable, "DECWVL", "Value");
                            top = vl.Substring(0, 4);
                            bottom = vl.Substring(4, 4);
                        }
                        // int.Parse throws on non-numeric text, and the catch reports it. Example:
                        // top 0 and bottom 483 give (484 / 8) * 8 = 480.
                        int width = (int.Parse(right) - int.Parse(left) + 1) / 8 * 8;
                        int height = (int.Parse(bottom) - int.Parse(top) + 1) / 8 * 8;
                        ImageSize = new Size(width, height);
                    }
                    else if (wideSetStatus == "0")
                    {
                        // With the window off, each FV model uses a fixed full size and every
                        // other type 844x640.
                        switch (DeviceN)
                        {
                            case DeviceNames.FV400: ImageSize = new Size(1600, 1200); break;
                            case DeviceNames.FV300: ImageSize = new Size(1280, 1024); break;
                            case DeviceNames.FV100: ImageSize = new Size(1280, 960); break;
                            case DeviceNames.FV200: ImageSize = new Size(1920, 1080); break;
                            case DeviceNames.FV500: ImageSize = new Size(2592, 2048); break;
                            case DeviceNames.FV50: ImageSize = new Size(1024, 800); break;
                            case DeviceNames.FV30: ImageSize = new Size(1024, 800); break;
                            default: ImageSize = new Size(844, 640); break;
                        }
                    }
                    else
                        return false;
                    // These calls decode the stored codes into ConnectParameters. They only change
                    // the settings held here; ChangeComPara is not called.
                    ParameterParse("TRABAD", CommonUtils.GetTableResult(tptable, "TRABAD", "Value"));
                    ParameterParse("TRAPAR", CommonUtils.GetTableResult(tptable, "TRAPAR", "Value"));
                    ParameterParse("TRAD&S", CommonUtils.GetTableResult(tptable, "TRAD&S", "Value"));
                    // IP and mask are copied as plain text here. Only Menu writes go through the
                    // byte-based conversion in ParameterParse.
                    ConnectParameters.IP = CommonUtils.GetTableResult(tptable, "TRAIPA", "Value");
                    ConnectParameters.Mask = CommonUtils.GetTableResult(tptable, "TRAMSK", "Value");
                }
                catch (Exception ex)
                {
                    m_Message += "\nUpdate Config File Fail. " + ex.Message;
                    return false;
                }
            }
            else
                return false;

            // The timestamp is updated only on success, so a failure is retried on the next call
            // without the cache delay.
            lastConfigUpdateTime = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Routes raw reads to the helper of the current transport. -2 means no transport is set.
        /// </summary>
        private int Readbytes(byte[] data, int offset, int count, int timeout)
        {
            switch (ConnectT)
            {
                case ConnectType.SerialPort:
                    return _serSystem.Readbytes(data, offset, count, timeout);
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient:
                    return _lanSystem.Readbytes(data, offset, count, timeout);
                default:
                    return -2;
            }
        }

        /// <summary>
        /// 发送字符串
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>发送字节数</returns>
        public int Sendbytes(string str)
        {
            // Returns the helper's send count, or -2 when ConnectT is None, for example after
            // DeviceDisConnect.
            switch (ConnectT)
            {
                case ConnectType.SerialPort: return _serSystem.Sendbytes(str);
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient: return _lanSystem.Sendbytes(str);
                default: return -2;
            }
        }

        /// <summary>
        /// 发送字节
        /// </summary>
        /// <param name="data">字节</param>
        /// <returns>发送字节数</returns>
        public int Sendbytes(byte[] data)
        {
            switch (ConnectT)
            {
                case ConnectType.SerialPort: return _serSystem.Sendbytes(data);
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient: return _lanSystem.Sendbytes(data);
                default: return -2;
            }
        }

        /// <summary>
        /// Refuses serial links with -2, so only the TCP image request can use it.
        /// </summary>
        private int LanSendbytes(byte[] data)
        {
            switch (ConnectT)
            {
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient: return _lanSystem.Sendbytes(data);
                default: return -2;
            }
        }

        /// <summary>
        /// Returns 0 when no transport is set, so polling loops see silence rather than an error
        /// code.
        /// </summary>
        private int BytesToRead()
        {
            switch (ConnectT)
            {
                case ConnectType.SerialPort: return _serSystem.BytesToRead();
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient: return _lanSystem.BytesToRead();
                default: return 0;
            }
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="answerstr">返回的字符串</param>
        /// <param name="timeout">超时时间</param>
        /// <returns>字节数</returns>
        public int Receive(out string answerstr, int timeout)
        {
            // answerstr is emptied first, so every exit path leaves it with a defined value.
            answerstr = "";
            switch (ConnectT)
            {
                case ConnectType.SerialPort:
                    {
                        // Get replies are read with a separate routine on both transports, and the
                        // serial path also uses it for every Get command.
                        if (CommendT == CommendTypes.Get)//如果是Get返回值要求工程代码
                            return _serSystem.GReadBytes(out answerstr, timeout);
                        else
                            return _serSystem.ReadBytes(out answerstr, timeout, "\r");

                    }
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient:
                    {
                        int result;
                        switch (CommendT)
                        {
                            case CommendTypes.Menu:
                                result = _lanSystem.Readbytes(out answerstr, timeout);

                                switch (DeviceN)
                                {
                                    case DeviceNames.Control:
                                    case DeviceNames.Control_O:
                                    // For Control-type devices, the connection is checked after
                                    // each menu reply or tagged read over TCP.
                                    case DeviceNames.Control_S: _lanSystem.CheckConnect(); break;
                                }
                                return result;
                            case CommendTypes.Get:
                                // The TCP Get reader takes no timeout argument, so the caller's
                                // time is not applied to Get replies over TCP.
                                return _lanSystem.GReadbytes(out answerstr);
                            default: return _lanSystem.Readbytes(out answerstr, timeout);
                        }
                    }
                // -1 with no transport matches the no-reply code that CommendResponse reports.
                default: return -1;
            }


        }
        /// <summary>
        /// Reads the image reply until one of the end markers appears, writing into stream.
        /// GetImage reaches it through ImageReceive(DeviceNames, ...).
        /// </summary>
        private int Receive(string[] endTags, ref MemoryStream stream)
        {
            switch (ConnectT)
            {
                case ConnectType.SerialPort:
                    return _serSystem.ReadBytes(endTags, ref stream);
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient:
                    int result = _lanSystem.Readbytes(endTags, ref stream);
                    switch (DeviceN)
                    {
                        case DeviceNames.Control:
                        case DeviceNames.Control_O:
                        case DeviceNames.Control_S: _lanSystem.CheckConnect(); break;
                    }
                    return result;

                default: return -1;
            }
        }

        /// <summary>
        /// Fixed-length image read used only for TCP. Serial links get -2.
        /// </summary>
        private int ImageReceive(int length, int width, int height, ref MemoryStream imagestream)
        {
            switch (ConnectT)
            {
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient: return _lanSystem.ImageRead(length, width, height, ref imagestream);
                default: return -2;
            }

        }
        private int ImageReceive(ref int width, ref int height, ref MemoryStream imagestream)
        {
            switch (ConnectT)
            {
                case ConnectType.SerialPort: return _serSystem.ImageRead(ref width, ref height, ref imagestream);
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient: return _lanSystem.ImageRead(ref width, ref height, ref imagestream);
                default: return -2;
            }

        }

        /// <summary>
        /// Failure-image reads in the single-stream form exist only for TCP.
        /// </summary>
        private int FalImageReceive(ref int count, ref int width, ref int height, ref MemoryStream imagestream)
        {
            switch (ConnectT)
            {
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient: return _lanSystem.FalImageRead(ref count, ref width, ref height, ref imagestream);
                default: return -2;
            }

        }

        private int MultiParaLibFalImageReceive(ref int count, ref List<FailImage> failimagelist)
        {
            switch (ConnectT)
            {
                case ConnectType.SerialPort: return _serSystem.MultiParaLibFalImageRead(ref count, ref failimagelist);
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient: return _lanSystem.MultiParaLibFalImageRead(ref count, ref failimagelist);
                default: return -2;
            }
        }

        /// <summary>
        /// Only serial links reconfigure their port after a Menu write. TCP links keep the socket
        /// as it is.
        /// </summary>
        private void ChangeComPara(string cmdstr, Connector connectParameters)
        {
            switch (ConnectT)
            {
                case ConnectType.SerialPort:
                    _serSystem.ChangeComPara(cmdstr, connectParameters);
                    break;
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient:
                    break;
                default: return;
            }
        }

        private bool FileTran(string path, ref string info)
        {
            // IsReceiving is held for the whole transfer so SendCommand and the image calls refuse
            // to touch the port. It is cleared even when the transfer fails.
            IsReceiving = true;
            bool result = false;
            // With no transport set, no branch runs and result stays false.
            switch (ConnectT)
            {
                case ConnectType.SerialPort:
                    result = _serSystem.FileTran(path, ProcessIncreased, ref info);
                    break;
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient:
                    result = _lanSystem.FileTran(path, ProcessIncreased, ref info);
                    break;


            }
            IsReceiving = false;
            return result;
        }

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
        /// 清除输入缓存
        /// </summary>
        public void DiscordInbuffer()
        {
            switch (ConnectT)
            {
                case ConnectType.SerialPort: _serSystem.DiscordInbuffer(); return;
                case ConnectType.TcpSocket:
                case ConnectType.Tcpclient:

                    // On TCP only the bytes already buffered are drained. Bytes still in flight
                    // are not waited for.
                    int length = BytesToRead();
                    if (length > 0)
                    {
                        byte[] bytes = new byte[length];
                        // The 100 ms timeout bounds the read of bytes that were already counted.
                        Readbytes(bytes, 0, length, 100);
                    }
                    break;
                default: return;
            }

        }

        /// <summary>
        /// Sets CommendT so a following Receive picks the right reader, then frames the command
        /// with Protocols.CreateCmd and sends it.
        /// </summary>
        private int SendCommandOnly(string cmdStr, string cmdval, CommendTypes type)
        {
            CommendT = type;
            // Convert.ToByte throws if DeviceAddress is outside 0..255.
            return Sendbytes(Protocols.CreateCmd(Convert.ToByte(DeviceAddress), cmdStr, cmdval, type));
        }

        private CommendResponse SendDCommand(string cmdStr, string cmdval, int time)
        {
            // Download is a two-step handshake. The command must be answered with ACK (0x06)
            // ending in CR before the raw value is sent, and the final reply is returned.
            int result = SendCommandOnly(cmdStr, cmdval, CommendTypes.Download);
            var begintime = DateTime.Now;
            if (result > 0)
            {
                result = Receive(out string answer, time);
                if (result > 0 && answer.StartsWith("\u0006") && answer.EndsWith("\r"))//回复= ACK
                {
                    // The value is sent a second time, unframed, as plain bytes through Sendbytes.
                    result = Sendbytes(cmdval);
                    if (result > 0)//发送字符串长度结束
                    {
                        result = Receive(out answer, time);
                        // The final reply is parsed with the Download type, which CommendResponse
                        // reports only as "06" or "15".
                        return new CommendResponse(cmdStr, CommendTypes.Download.ToString(), result, answer, DateTime.Now.Subtract(begintime));
                    }
                    return new CommendResponse(-2, DateTime.Now.Subtract(begintime));
                }
                else//没收到ACK
                {
                    // A missing or non-ACK first reply is reported as -2, the same code as a send
                    // failure.
                    return new CommendResponse(-2, DateTime.Now.Subtract(begintime));
                }
            }
            else//发送命令字符串没有结果
            {
                return new CommendResponse(result, DateTime.Now.Subtract(begintime));
            }
        }

        /// <summary>
        /// The clock starts after the send, so CommandTime covers only the wait for the reply.
        /// </summary>
        private CommendResponse SendGCommand(string cmdStr, string cmdval, int time)
        {
            var result = SendCommandOnly(cmdStr, cmdval, CommendTypes.Get);
            var begintime = DateTime.Now;
            if (result > 0)
            {
                result = Receive(out string answer, time);
                return new CommendResponse(cmdStr, CommendTypes.Get.ToString(), result, answer, DateTime.Now.Subtract(begintime));
            }
            else//发送命令字符串没有结果
            {
                return new CommendResponse(result, DateTime.Now.Subtract(begintime));
            }
        }

        private CommendResponse SendTCommand(string cmdStr, Dictionary<string, string> valueT, int time)
        {
            string val = "";
            var begintime = DateTime.Now;
            foreach (string str in valueT.Keys)
            {
                string key = "";
                // Six-character tags send only their last 3 chars. Each value must be 1..20 chars
                // and is encoded as key + 2-digit uppercase hex length + value. Example: "ABC"
                // with "12345" gives "ABC0512345".
                if (str.Length == Protocols.FullTagLength)//字符串标签
                    key = str.Substring(3);
                else if (str.Length == 3)
                    key = str;
                else
                {
                    // A key of any other length aborts the whole command, and nothing is sent.
                    return new CommendResponse(-2, DateTime.Now.Subtract(begintime));
                }
                //检查标签值长度 每次value检查长度
                if (valueT[str].Length > 0 && valueT[str].Length < 21)
                    val += key + valueT[str].Length.ToString("x2").ToUpper() + valueT[str];
                else
                {
                    return new CommendResponse(-2, DateTime.Now.Subtract(begintime));
                }

            }
            // All pairs are joined into one value. An empty dictionary sends the command with an
            // empty value.
            var result = SendCommandOnly(cmdStr, val, CommendTypes.T);
            if (result > 0)
            {
                result = Receive(out string answer, time);
                // The reply is parsed as T type, so both ACK and NAK replies return their text
                // with Result 1.
                return new CommendResponse(cmdStr, CommendTypes.T.ToString(), result, answer, DateTime.Now.Subtract(begintime));
            }
            else//发送命令字符串没有结果
            {
                return new CommendResponse(result, DateTime.Now.Subtract(begintime));
            }
        }

        /// <summary>
        /// Picks the end markers for the reply to PHTSHT from the device type. FS56, FS76 and FS36N
        /// use one set and all other types the other.
        /// </summary>
        private int ImageReceive(DeviceNames name, ref MemoryStream stream)
        {
            string[] endTag;
            switch (name)
            {
                case DeviceNames.FS56:
                case DeviceNames.FS76:
                case DeviceNames.FS36N:
                    // The first two end markers are success and failure. The duplicate third entry
                    // keeps the array length at 3 for both families.
                    endTag = new string[] { "P0P\u0006.", "P0P\u0015.", "P0P\u0006." };
                    break;
                default:
                    endTag = new string[] { "\u0003\u0004\r", "\u00FF\u00D9\u0003", "\u0003\u0004\r" };
                    break;

            }
            return Receive(endTag, ref stream);

        }

        #endregion

        #region 其他方法

        /// <summary>
        /// Maps the device name text to a DeviceNames value. Every unmatched name, including an
        /// empty one, falls through to FS36N.
        /// </summary>
        private DeviceNames StrToEnum(string str)
        {
            // isSimple is reset on every call, whatever the name.
            isSimple = false; ;
            // The order matters, because prefixes overlap: "FV3" is split by length into FV300 or
            // FV30, and "ECS" must be tested before "EC".
            if (str.StartsWith("FS39"))
                return DeviceNames.FS39;
            else if (str.StartsWith("FS56"))
                return DeviceNames.FS56;
            else if (str.StartsWith("FS76"))
                return DeviceNames.FS76;
            else if (str.StartsWith("FV1"))
                return DeviceNames.FV100;
            else if (str.StartsWith("FV2") && (str.Length == 5 || str.Length == 6))
                return DeviceNames.FV200;
            else if (str.StartsWith("FV3") && str.Length == 5)
                return DeviceNames.FV300;
            else if (str.StartsWith("FV3") && str.Length == 4)
                return DeviceNames.FV30;
            else if (str.StartsWith("FV4"))
                return DeviceNames.FV400;
            else if (str.StartsWith("FV5") && str.Length == 4)
                return DeviceNames.FV50;
            else if (str.StartsWith("FV5") && str.Length == 5)
            {
                // A 5-character "FV5…E" name is an FV50 variant. Name is shortened to its first 4
                // chars so later checks see the base model.
                if (str.EndsWith("E"))
                {
                    // Name is changed here as a side effect, so callers that set Name before
                    // calling see the shortened form afterwards.
                    Name = str.Substring(0, 4);
                    return DeviceNames.FV50;
                }
                else
                    return DeviceNames.FV500;
            }
            else if (str.StartsWith("ECS"))
            {
                // The ECS check sends a command while still connecting, which requires State to
                // already be non-Disconnected.
                var responses = SendCommand("INFFMW", CommendTypes.Read);
                // A Value ending in "B" selects Control_O. A failed read leaves one of
                // CommendResponse's failure texts, none of which ends in "B", so Control is
                // chosen.
                if (responses.Value.EndsWith("B"))
                    return DeviceNames.Control_O;
                else
                    return DeviceNames.Control;

            }
            else if (str.StartsWith("EC"))
            {
                return DeviceNames.Control_S;
            }
            else if (str.StartsWith("HS32") && str.Length > 5)
            {
                // HS32 names longer than 5 characters map to FV30.
                return DeviceNames.FV30;
            }
            else
                return DeviceNames.FS36N;

        }

        /// <summary>
        /// 读取SN信息
        /// </summary>
        /// <param name="sn">SN号</param>
        /// <returns>读取结果</returns>
        private int ReadSerialNumber(out string sn)
        {
            // The request is a pre-framed byte array sent without CreateCmd, so DeviceAddress
            // plays no part.
            byte[] commend = { 0x02, 0x47, 0x0D, 0x53, 0x4E, 0x48, 0x03 };
            sn = string.Empty;
            int result = Sendbytes(commend);

            if (result > 0)
            {
                //FV50、FV30非串口连接时等待
                if (DeviceN == DeviceNames.FV50 || DeviceN == DeviceNames.FV30)
                {
                    if (ConnectT != ConnectType.SerialPort)
                        Thread.Sleep(200);
                }
                // CommendT is not set here, so Receive picks its reader from the last command
                // sent. In ReadDeviceSn that is the Read command.
                result = Receive(out string reply, DefaultTimeOut);
                if (result > 0)
                {
                    // Getbytes maps each character to one byte, clamped at 0xFF. Example: 06 'A'
                    // 'B' '1' 0D gives "AB1".
                    byte[] answer = CommonUtils.Getbytes(reply);
                    // The reply must start with ACK and be longer than 3 bytes. The serial number
                    // is the bytes between ACK and the last byte.
                    if (answer[0] == 0x06 && answer.Length > 3)
                        sn = System.Text.Encoding.ASCII.GetString(answer, 1, answer.Length - 2);
                    else
                        result = 0;
                }
                else
                    result = -1;
            }
            // The return is the receive count on success, 0 for a reply without ACK, or -1 for no
            // reply. ReadDeviceSn treats every value of 0 or less as no serial number.
            return result;
        }

        private ImageResponse FvGetLastImage(byte[] cmd)
        {
            TimeSpan spantime;
            var stream = new MemoryStream();
            int result;
            int width = 0;
            int height = 0;
            var begintime = DateTime.Now;
            try
            {
                // Stale input is cleared first, so the image reader starts at the reply.
                DiscordInbuffer();
                result = Sendbytes(cmd);
                // A send result of 0 still goes on to the read. Only negative codes stop here.
                if (result >= 0)
                {
                    result = ImageReceive(ref width, ref height, ref stream);
                    if (result > 0)
                    {
                        // ImageSize takes the received dimensions only when the read succeeded.
                        ImageSize.Width = width; ImageSize.Height = height;
                        spantime = DateTime.Now.Subtract(begintime);
                        return new ImageResponse(result, stream, spantime, width, height);
                    }
                    spantime = DateTime.Now.Subtract(begintime);
                    return new ImageResponse(result, spantime);
                }
                spantime = DateTime.Now.Subtract(begintime);
                return new ImageResponse(result, spantime);
            }
            catch
            {
                spantime = DateTime.Now.Subtract(begintime);
                return new ImageResponse(-1, spantime);
            }


        }

        private ImageResponse FvGetLastImage(int width, int height)
        {
            TimeSpan spantime;
            int length;
            // The expected RAW length is fixed per model: 1600*1200 for FV400, and 1280*1024 for
            // every other model.
            if (DeviceN == DeviceNames.FV400)
                length = 1920000;
            else
                length = 1310720;
            byte[] cmd = { 0x02, 0x47, 0x0D, 0x4C, 0x49, 0x4D, 0x03 };
            MemoryStream stream = new MemoryStream();
            int result;
            var begintime = DateTime.Now;
            try
            {
                result = LanSendbytes(cmd);
                // The caller's width and height are passed to the reader and returned in the
                // response unchanged.
                if (result >= 0)
                    result = ImageReceive(length, width, height, ref stream);
                else
                {
                    spantime = DateTime.Now.Subtract(begintime);
                    return new ImageResponse(result, spantime);
                }
            }
            catch
            {
                spantime = DateTime.Now.Subtract(begintime);
                return new ImageResponse(-1, spantime);
            }
            spantime = DateTime.Now.Subtract(begintime);
            // The stream is attached whatever result the read returned.
            return new ImageResponse(result, stream, spantime, width, height);
        }

        private ImageResponse FvGetLastFalImages()
        {
            TimeSpan spantime;
            var stream = new MemoryStream();
            List<FailImage> failImages = new List<FailImage>();
            byte[] cmd = { 0x02, 0x47, 0x0D, 0x46, 0x41, 0x4C, 0x03 };
            int result;
            int width = 0;
            int height = 0;
            int count = 0;
            var begintime = DateTime.Now;
            try
            {
                // Stale input is cleared before the request, as in FvGetLastImage.
                DiscordInbuffer();
                result = Sendbytes(cmd);
                if (result > 0)
                {
                    // FV30, and any device whose table has AUTCRT, uses the
                    // multi-parameter-library format that returns a list of images instead of one
                    // stream.
                    if (DeviceN == DeviceNames.FV30 || string.IsNullOrEmpty(CommonUtils.GetTableResult(ConfigParameters.MTable, "AUTCRT", "Value")) == false)
                    {
                        // count and failImages are filled by the helper. A result of 0 or more
                        // counts as success here, while the single-image path needs more than 0.
                        result = MultiParaLibFalImageReceive(ref count, ref failImages);
                        if (result >= 0)
                        {
                            spantime = DateTime.Now.Subtract(begintime);
                            return new ImageResponse(result, spantime, count, failImages);
                        }
                        spantime = DateTime.Now.Subtract(begintime);
                        return new ImageResponse(result, spantime);
                    }
                    else
                    {
                        result = FalImageReceive(ref count, ref width, ref height, ref stream);

                        if (result >= 0)
                        {
                            ImageSize.Width = width; ImageSize.Height = height;
                            spantime = DateTime.Now.Subtract(begintime);
                            return new ImageResponse(result, stream, spantime, count, width, height);
                        }
                        spantime = DateTime.Now.Subtract(begintime);
                        return new ImageResponse(result, spantime);
                    }

                }
                spantime = DateTime.Now.Subtract(begintime);
                return new ImageResponse(result, spantime);
            }
            catch (Exception)
            {
                spantime = DateTime.Now.Subtract(begintime);
                return new ImageResponse(-1, spantime);
            }

        }

        private void Update(string cmdStr, string cmdval)
        {
            // Only connection and window tags and the two trigger tags update local state. Any
            // other Menu command changes nothing here.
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
                    // ParameterParse recomputes ConnectParameters or ImageSize, and then a serial
                    // link applies the new port settings at once.
                    ParameterParse(cmdStr, cmdval);
                    ChangeComPara(cmdStr, ConnectParameters);
                    break;
                case "INSTRI":
                    // Trigger strings written by Menu are stored as sent, without the hex decoding
                    // that UpdateConfig applies to table values.
                    m_TON = cmdval;
                    break;
                case "INSUTR":
                    m_TOFF = cmdval;
                    break;
            }
        }

        private void ParameterParse(string cmdstr, string cmdval)
        {
            // Chars are narrowed to bytes and clamped at 0xFF, so binary values carried in strings
            // survive the conversion. The IP and mask take the last 4 bytes.
            byte[] values = new byte[cmdval.Length];
            int i = 0;
            foreach (var c in cmdval)
                if (c < 255)
                    values[i++] = (byte)c;
                else
                    values[i++] = 0xFF;
            int baudRate;
            int dataBits;
            StopBits stopBits;
            Parity parity;
            switch (cmdstr)
            {
                case "TRABAD":
                    // Codes 0..9 map to 300..115200 baud. Any other code stores 0.
                    baudRate = 0;
                    switch (cmdval)
                    {
                        case "0": baudRate = 300; break;
                        case "1": baudRate = 600; break;
                        case "2": baudRate = 1200; break;
                        case "3": baudRate = 2400; break;
                        case "4": baudRate = 4800; break;
                        case "5": baudRate = 9600; break;
                        case "6": baudRate = 19200; break;
                        case "7": baudRate = 38400; break;
                        case "8": baudRate = 57600; break;
                        case "9": baudRate = 115200; break;
                    }
                    ConnectParameters.BaudRate = baudRate;
                    break;
                case "TRAD&S":
                    dataBits = 0;
                    stopBits = StopBits.One;
                    // When parity is None the frame is forced to 8N1 whatever the value is. TRAPAR
                    // below does the same, so UpdateConfig parses TRAPAR before TRAD&S.
                    if (ConnectParameters.Parity == Parity.None)
                    {
                        ConnectParameters.DataBits = 8;
                        ConnectParameters.StopBits = StopBits.One;
                        break;
                    }
                    // 0 gives 7 data bits and 1 stop bit, 1 gives 7 and 2, and 2 gives 8 and 1.
                    // Any other code stores 0 data bits.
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
                case "TRAPAR":
                    // 0 is None, 1 Odd and 2 Even. Unknown codes fall back to None, which forces
                    // 8N1.
                    parity = Parity.None;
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
                case "TRAPRM":
                    // A value of 1 resets the serial settings to 9600 8N1. Other values change
                    // nothing.
                    if (cmdval == "1")
                    {
                        ConnectParameters.BaudRate = 9600;
                        ConnectParameters.DataBits = 8;
                        ConnectParameters.StopBits = StopBits.One;
                        ConnectParameters.Parity = Parity.None;
                    }
                    break;
                case "TRAIPA":
                    // Fewer than 4 chars in cmdval gives a negative index and throws.
                    ConnectParameters.IP = values[cmdval.Length - 4].ToString() + "." + values[cmdval.Length - 3].ToString() + "." + values[cmdval.Length - 2].ToString() + "." + values[cmdval.Length - 1].ToString();
                    break;
                case "TRAMSK":
                    ConnectParameters.Mask = values[cmdval.Length - 4].ToString() + "." + values[cmdval.Length - 3].ToString() + "." + values[cmdval.Length - 2].ToString() + "." + values[cmdval.Length - 1].ToString();
                    break;
                case "DECWDE":
                case "DECWDT":
                case "DECWDB":
                case "DECWDL":
                case "DECWDR":
                case "DECWHL":
                case "DECWVL":
                    {
                        switch (DeviceN)
                        {

                            case DeviceNames.FV400:
                            case DeviceNames.FV300:
                            case DeviceNames.FV100:
                            case DeviceNames.FV200:
                            case DeviceNames.FV500:
                            case DeviceNames.FV50:
                            case DeviceNames.FV30:
                                {
                                    // A window change re-reads the window from the device rather
                                    // than trusting the value just written. The combined tags are
                                    // tried first, then the 4 single tags; a failed read leaves
                                    // ImageSize as it was.
                                    var responses1 = SendCommand("DECWDE", CommendTypes.Read);
                                    // These are Read commands, so they never re-enter Update,
                                    // which follows only Menu commands. The Read parsing returns
                                    // the padded 8-character field.
                                    if (responses1.Result > 0 && responses1.Value == "1")
                                    {
                                        string[] tagValues = new string[4];
                                        CommendResponse responseHL = SendCommand("DECWHL", CommendTypes.Read);
                                        if (responseHL.Result > 0)
                                        {
                                            CommendResponse responseVL = SendCommand("DECWVL", CommendTypes.Read);
                                            if (responseVL.Result <= 0)
                                                return;
                                            // The combined tags fill tagValues as top, bottom,
                                            // left, right, the same order as the four single tags
                                            // below.
                                            tagValues[0] = responseVL.Value.Substring(0, 4);
                                            tagValues[1] = responseVL.Value.Substring(4, 4);
                                            tagValues[2] = responseHL.Value.Substring(0, 4);
                                            tagValues[3] = responseHL.Value.Substring(4, 4);
                                        }
                                        else
                                        {
                                            string[] tags = new string[] { "DECWDT", "DECWDB", "DECWDL", "DECWDR" };
                                            for (int index = 0; index < tags.Length; index++)
                                            {
                                                var responseGet = SendCommand(tags[index], CommendTypes.Read);
                                                if (responseGet.Result <= 0)
                                                    return;
                                                tagValues[index] = responseGet.Value;
                                            }
                                        }
                                        // Example: left 0100 and right 0739 give (739 - 100 + 1) /
                                        // 8 * 8 = 640.
                                        var width = (int.Parse(tagValues[3]) - int.Parse(tagValues[2]) + 1) / 8 * 8;
                                        var height = (int.Parse(tagValues[1]) - int.Parse(tagValues[0]) + 1) / 8 * 8;
                                        ImageSize = new Size(width, height);
                                    }
                                    else
                                    {
                                        // With the window off the full-size values apply. The
                                        // default here is 1280x1024, while UpdateConfig uses
                                        // 844x640.
                                        switch (DeviceN)
                                        {
                                            case DeviceNames.FV100:
                                                ImageSize = new Size(1280, 960); break;
                                            case DeviceNames.FV200:
                                                ImageSize = new Size(1920, 1080); break;
                                            case DeviceNames.FV300:
                                                ImageSize = new Size(1280, 1024); break;
                                            case DeviceNames.FV500:
                                                ImageSize = new Size(2592, 2048); break;
                                            case DeviceNames.FV400:
                                                ImageSize = new Size(1600, 1200); break;
                                            case DeviceNames.FV50:
                                                ImageSize = new Size(1024, 800); break;
                                            case DeviceNames.FV30:
                                                ImageSize = new Size(1024, 800); break;
                                            default: ImageSize = new Size(1280, 1024); break;
                                        }
                                    }
                                    break;
                                }
                            case DeviceNames.FS39:
                                // FS39 always uses 832x640, and all other types 0x0, whatever the
                                // window tag says.
                                ImageSize = new Size(832, 640);
                                break;
                            default: ImageSize = new Size(0, 0); break;
                        }
                        break;
                    }
            }
        }

        private void ConfigFile(string answer)
        {
            // "Tag" is looked for only in the first 12 chars. If found after position 0, the
            // preceding header is cut off and the format is marked as version 2.
            int index = answer.IndexOf("Tag", 0, Math.Min(12, answer.Length));
            string normalStr, ot;
            if (index > 0)//第一行不是tag时去掉
            {
                answer = answer.Substring(index, answer.Length - index);
                ConfigParameters.Version = 2;
            }
            else
                ConfigParameters.Version = 1;
            // Text after "###" is kept as a list of extra lines, trimmed with blanks removed. Text
            // before it is parsed as the table.
            index = answer.IndexOf("###", 0, answer.Length);
            // A "###" at position 0 does not split the text, so the whole answer goes to the table
            // parser.
            if (index > 0)
            {
                normalStr = answer.Substring(0, index);
                ot = answer.Substring(index);
            }
            else
            {
                normalStr = answer;
                ot = string.Empty;

            }

            // The config text is re-encoded as GB2312 before parsing, which requires that code
            // page to be available.
            var s = new MemoryStream(Encoding.GetEncoding("GB2312").GetBytes(normalStr));
            try
            {
                // StringToDataTable returns an empty table when the header has fewer than 11
                // columns, and it throws on a short row. A throw leaves the empty table set by
                // UpdateConfig.
                ConfigParameters.MTable = CommonUtils.StringToDataTable(s);
                // Example: "###\n a \n\n b" gives DList "###", "a", "b".
                ConfigParameters.DList = new List<string>(ot.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()));
            }
            catch (Exception e)
            {
                m_Message += "\nConfig file Parse Error!" + e.Message;
            }
        }

        private void ConfigFileNames(string answer)
        {
            var s = new MemoryStream(Encoding.GetEncoding("GB2312").GetBytes(answer));

            Dictionary<int, string> setNamesList = new Dictionary<int, string>();
            try
            {
                Encoding encoding = Encoding.GetEncoding("GB2312");
                StreamReader sr = new StreamReader(s, encoding);
                string currLineStr = "";
                int k = 0;
                int length = 0;
                while ((currLineStr = sr.ReadLine()) != null)
                {
                    if (k == 0)
                    {
                        // The first line "sizeNNNN" gives the expected total name length. Every
                        // later "s#" line is a set name keyed by its line index.
                        if (currLineStr.Length == 8 && currLineStr.StartsWith("size"))
                            int.TryParse(currLineStr.Substring(4, 4), out length);
                    }
                    if (k > 0 && currLineStr.Length > 2 && currLineStr.StartsWith("s#"))
                        setNamesList.Add(k, currLineStr.Substring(2));
                    k++;
                }
                if (length > 0)
                {
                    foreach (var kv in setNamesList)
                        length -= kv.Value.Length;
                }
                sr.Close();
                // SetNames is replaced only when parsing finishes without an exception. Errors
                // leave the previous dictionary in place.
                ConfigParameters.SetNames = setNamesList;
            }
            catch (Exception)
            { }
        }

        private bool Auto(string cmd, int timeout, out string infoStr)
        {

            if (State != ConnectionState.Disconnected && !IsReceiving)
            {
                if (SendCommandOnly(cmd, "", CommendTypes.Control) <= 0)
                {
                    infoStr = "send data failed";
                    return false;
                }
                // Replies are read until an ACK "C{...}" payload (returned without its wrapper), a
                // NAK, or an empty timeout. Short or unknown replies are skipped.
                while (true)
                {
                    // Each Receive is a fresh wait of timeout ms, so every reply that does not
                    // match starts another wait.
                    if (Receive(out infoStr, timeout) > 0)
                    {
                        if (infoStr.Length >= 6 && infoStr.StartsWith("\u0006C{") && infoStr.EndsWith("}\r"))
                        {
                            // Example: ACK "C{OK}" CR, seven characters, gives Substring(3, 2) =
                            // "OK".
                            infoStr = infoStr.Substring(3, infoStr.Length - 5);
                            return true;
                        }
                        else if (infoStr.Length < 3)
                            continue;
                        else if (infoStr.StartsWith("\u0015") && infoStr.EndsWith("\r"))
                        {
                            infoStr = string.Empty;
                            return false;
                        }
                        else
                            continue;
                    }
                    else if (string.IsNullOrEmpty(infoStr))
                        break;

                }
                infoStr = "no data receive ";
                return false;
            }
            else
            {
                infoStr = "disconnect or is receiving";
                return false;
            }
        }

        #endregion
    }

}
