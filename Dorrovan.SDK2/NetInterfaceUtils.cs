/*
 * Lists the machine's usable IPv4 network interfaces and uses a UDP broadcast from a chosen one to
 * find devices or to send them a temporary address. UpdateNetworkInterfaces, which the constructor
 * runs, fills NetInterfaceInfos, and callers pick an interface by its index in that list.
 * SearchDevice and SetTempIpByUdp both go through UdpBroadCast. It binds a socket to the
 * interface's address on port 8192, sends one datagram to port 4096 of the broadcast address, and
 * gathers replies until a receive times out. IsSearching makes any call that finds it set return
 * an empty list, and it is cleared in a finally block when the broadcast ends.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Dorrovan.SDK2
{
    public class NetInterfaceUtils
    {
        /// <summary>
        /// The list is cleared and refilled in place by UpdateNetworkInterfaces, so the index of an
        /// interface can change after each refresh.
        /// </summary>
        public List<NetInterfaceInfo> NetInterfaceInfos { get; private set; } = new List<NetInterfaceInfo>();

        /// <summary>
        /// ctor
        /// </summary>
        public NetInterfaceUtils()
        {
            UpdateNetworkInterfaces();
        }

        /// <summary>
        /// Builds a readable summary: the interface count, then one block per interface with its
        /// name, description, link state, IPv4 address and mask, and speed.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("Number of available network interfaces: {0}\n", NetInterfaceInfos.Count));

            foreach (var item in NetInterfaceInfos)
            {
                sb.Append(
                    @"==============" +
                    "\nName:" + item.Name +
                    "\nDescription:" + item.Description +
                    string.Format("\nIs Link Up:{0}\nIPV4 Address:{1} mask:{2}\nSpeed:{3}",
                      item.IsUp, item.Ipv4address, item.Ipv4mask, item.Speed));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Broadcasts a fixed three-byte query. firstTimeOut is how long to wait for the first
        /// reply, timeOut is the wait for each later reply, and isquick stops after the first
        /// reply. Each reply loses its first and last bytes and is decoded as ASCII. The device
        /// name is the text before the first '|', or the whole text if there is no '|'. For
        /// example, a 10-byte reply yields 8 characters. Only IpEndPoint and Name are filled in.
        /// </summary>
        public List<OnlineDeviceInfo> SearchDevice(int index, int firstTimeOut, int timeOut, bool isquick)
        {
            byte[] cmd = new byte[] { 0x2, 0x4c, 0x0d };

            var udpDatas = UdpBroadCast(index, cmd, firstTimeOut, timeOut,isquick);

            var devicelist = new List<OnlineDeviceInfo>();

            foreach (var item in udpDatas)
            {
                // A datagram too short to hold the two framing bytes is no device's reply.
                if (item.Data.Length < 2)
                    continue;
                var devicedata = new OnlineDeviceInfo();
                devicedata.IpEndPoint = item.RemoteEndPoint;

                var info = Encoding.ASCII.GetString(item.Data, 1, item.Data.Length - 2);
                if (info.Contains('|'))
                {
                    var infos = info.Split('|');
                    devicedata.Name = infos[0];  //设备名称

                }
                else
                {
                    devicedata.Name = info;
                }
                devicelist.Add(devicedata);
            }
            return devicelist;
        }

        public int SetTempIpByUdp(int index, string deviceIp, string ip, string mask, string gateway)
        {
            // The payload joins the device address, new address, mask and gateway with ';'. The
            // method returns the number of replies received, waiting 400 ms for the first reply
            // and 100 ms for each later one.
            byte[] cmdsend = Protocols.CreateCmd(0, "REGIP", deviceIp + ";" + ip + ";" + mask + ";" + gateway, CommandTypes.Control);
            return UdpBroadCast(index, cmdsend,400,100,false).Count;
        }

        /// <summary>
        /// Returns an empty list when a broadcast is already running or the interface is down. A
        /// bad index throws ArgumentOutOfRangeException, but only when no broadcast is running,
        /// because that check comes first.
        /// </summary>
        List<UdpData> UdpBroadCast(int index, byte[] cmdsend, int firstTimeOut, int timeOut,bool isquick)
        {
            var datas = new List<UdpData>();

            if (this.IsSearching)
                return datas;

            if (index < 0 || index >= NetInterfaceInfos.Count)
                throw new ArgumentOutOfRangeException(string.Format("index={0}", index));

            var info = NetInterfaceInfos[index];

            if (!info.IsUp)
                return datas;

            Socket udpclient = null;
            try
            {
                this.IsSearching = true;

                udpclient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);//创建socket实例，绑定终结点

                // Binding to the interface's own IPv4 address sends the broadcast out of that
                // interface, using local port 8192.
                udpclient.Bind(new IPEndPoint(info.Ipv4address, 8192));
                udpclient.SendTimeout = 500;
                // A timeout of zero or less becomes 100 ms.
                udpclient.ReceiveTimeout = firstTimeOut > 0 ? firstTimeOut : 100;
                udpclient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);//支持广播

               
                // The BroadcastAddress app setting, if present, replaces the default
                // 255.255.255.255.
                EndPoint udpendpoint = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"] ?? "255.255.255.255"), 4096);//建立终端

                udpclient.SendTo(cmdsend, udpendpoint);//向终结点发送消息

                while (true)
                {
                    EndPoint remoteRemote;
                    byte[] data;
                    // ReceiveByUdp returns false on a receive timeout, which ends the collection
                    // normally.
                    if (!ReceiveByUdp(udpclient, out remoteRemote, out data))
                        break;

                    var d = new UdpData() { RemoteEndPoint = remoteRemote, Data = data };
                    datas.Add(d);

                    // After the first reply, quick mode stops at once. Otherwise the timeout
                    // switches to timeOut for each later reply, so collection ends after the first
                    // gap of that length.
                    if (datas.Count == 1)
                    {
                        if(isquick)
                        {
                            break;

                        }
                        else
                        {
                            udpclient.ReceiveTimeout = timeOut > 0 ? timeOut : 100;
                        }
                    }
                        
                }

                
            }
            catch (SocketException)
            {
                // A SocketException that reaches this catch, for example from Bind or SendTo,
                // discards every reply gathered so far, and an empty list is returned.
                datas.Clear();
            }
            finally
            {
                this.IsSearching = false;
                udpclient?.Close();
            }

            return datas;
        }

        /// <summary>
        /// Copies a received datagram into an array of its exact length. It returns false, with an
        /// Any:0 endpoint, for a zero-length datagram or any SocketException, including a receive
        /// timeout.
        /// </summary>
        bool ReceiveByUdp(System.Net.Sockets.Socket udpclient, out EndPoint p, out byte[] data)
        {
            EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            byte[] responeBuffer = new byte[1024];
            data = new byte[1];

            try
            {
                int nLength = udpclient.ReceiveFrom(responeBuffer, ref remote);

                p = remote;

                if (nLength > 0)
                {
                    //响应数据处理
                    data = new byte[nLength];
                    Array.Copy(responeBuffer, data, nLength);
                }
                else
                {
                    p = new IPEndPoint(IPAddress.Any, 0);

                    return false;
                }
            }
            catch (SocketException)
            {
                p = new IPEndPoint(IPAddress.Any, 0);

                return false;
            }

            return true;
        }

        public bool IsSearching { get; private set; }

        /// <summary>
        /// Skips loopback interfaces, those whose lowercased description contains any of the listed
        /// words, and those without IPv4 support. Interfaces that are down are kept, with IsUp set
        /// to false. When an interface has several IPv4 addresses the last one wins. When it has
        /// none, Ipv4address stays IPAddress.None.
        /// </summary>
        public void UpdateNetworkInterfaces()
        {
            NetInterfaceInfos.Clear();

            var infs = NetworkInterface.GetAllNetworkInterfaces();

            if (infs == null || infs.Length < 1)
                return;

            foreach (var inf in infs)
            {
                IPInterfaceProperties ip = inf.GetIPProperties();

                if (inf.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    inf.Description.ToLower().Contains("virtual") ||
                    inf.Description.ToLower().Contains("lookback") ||
                    inf.Description.ToLower().Contains("ppoe") ||
                    inf.Description.ToLower().Contains("bthpan") ||
                    inf.Description.ToLower().Contains("vpn") ||
                    !inf.Supports(NetworkInterfaceComponent.IPv4))
                {
                    continue;
                }

                NetInterfaceInfo item = new NetInterfaceInfo()
                {
                    Name = inf.Name,
                    Description = inf.Description,
                    Speed = inf.Speed,
                    IsUp = inf.OperationalStatus == OperationalStatus.Up,
                };

                UnicastIPAddressInformationCollection addresses = ip.UnicastAddresses;

                if (addresses != null)
                {
                    foreach (UnicastIPAddressInformation address in addresses)
                    {
                        if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            item.Ipv4address = address.Address;
                            item.Ipv4mask = address.IPv4Mask;
                        }
                    }
                }
                NetInterfaceInfos.Add(item);
            }
        }
    }

    /// <summary>
    /// One received datagram together with the endpoint it came from.
    /// </summary>
    public class UdpData
    {
        public EndPoint RemoteEndPoint { get; set; }
        public byte[] Data { get; set; }
    }

    public class OnlineDeviceInfo
    {
        public EndPoint IpEndPoint { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public IPAddress Ipv4mask { get; set; } = IPAddress.None;

        public int state { get; set; } = 0;


        /// <summary>
        /// Two devices are equal when their name, description, endpoint text, mask text and state
        /// all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var d = obj as OnlineDeviceInfo;

            if (d == null)
                return false;
            else
                return this.Name == d.Name && this.Description == d.Description && this.IpEndPoint.ToString() ==
                    d.IpEndPoint.ToString() && this.Ipv4mask.ToString() == d.Ipv4mask.ToString() && this.state == d.state;
        }

        /// <summary>
        /// The hash is built from ToString, which uses Name, IpEndPoint and state, all of them
        /// fields that Equals also compares. So equal objects always get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Name:{0} |IP:{1} |State:{2}", Name, IpEndPoint, state);
        }
    }


    /// <summary>
    /// One interface found by UpdateNetworkInterfaces. Its address and mask stay IPAddress.None
    /// when no IPv4 address is found.
    /// </summary>
    public class NetInterfaceInfo
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool IsUp { get; set; }

        public IPAddress Ipv4address { get; set; } = IPAddress.None;

        public IPAddress Ipv4mask { get; set; } = IPAddress.None;

        public long Speed { get; set; }
    }
}
