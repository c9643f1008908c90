/*
 * Discovers devices over UDP. Search binds a new socket to local port 8192 on the configured
 * address, or on any address. It broadcasts a fixed request to port 4096 and then collects replies
 * until a receive times out. SetTempIpByUdp uses the same socket setup to broadcast one REGIP
 * control command, and it reads no reply. Both methods recreate and close the shared Udpclient
 * field, so calls on one instance must not overlap.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Dorrovan.SDK2
{
    /// <summary>
    /// Finds devices by broadcasting a request on UDP port 4096 and collecting replies on local
    /// port 8192. Each instance has its own socket.
    /// </summary>
    public class DeviceDiscover
    {
        
        private Socket Udpclient;
        /// <summary>
        /// Endpoints that replied, in arrival order; entry i matches DeviceMessages[i]. Both lists
        /// are cleared at the start of each Search.
        /// </summary>
        private List<EndPoint> m_PointList = new List<EndPoint>();
        public List<string> DeviceMessages = new List<string>();
        /// <summary>
        /// Set to true on entry to Search or SetTempIpByUdp, and reset in their finally blocks.
        /// </summary>
        public bool IsSearching { get; private set; }
        /// <summary>
        /// Null means the socket binds to any local address.
        /// </summary>
        private IPAddress addressIp;
        public DeviceDiscover(IPAddress Localip)
        {
            addressIp = Localip;
        }
        public EndPoint[] Seach()
        {
            // Waits up to 800 ms for the first reply, then 200 ms for each further reply, and
            // collects every reply.
            return Search(800, 200, false);
        }
        /// <summary>
        /// Timeouts of zero or less become 100 ms. With isquick set, the first accepted reply ends
        /// the search. A SocketException outside the receive loop, such as port 8192 already being
        /// bound, empties both lists, so the method returns an empty array.
        /// </summary>
        public EndPoint[] Search(int firstTimeOut, int timeout, bool isquick)
        {
            IsSearching = true;
            try
            {
                m_PointList.Clear();
                DeviceMessages.Clear();
                string str = string.Empty;
                if (addressIp != null)
                {
                    str = addressIp.ToString();
                }

                Udpclient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                Udpclient.Bind(str.Length < 1 ? new IPEndPoint(IPAddress.Any, 8192) : new IPEndPoint(addressIp, 8192));
                Udpclient.SendTimeout = 500;
                Udpclient.ReceiveTimeout = firstTimeOut > 0 ? firstTimeOut : 100;
                sendRCmd();
                EndPoint receivePoint=null;
                while (true)
                {
                    string str2;
                    // The loop ends at the first timeout or socket error, or at the first reply
                    // that SearchByUdp rejects.
                    if (!this.SearchByUdp(out receivePoint, out str2))
                    {
                        break;
                    }
                    this.m_PointList.Add(receivePoint);
                    this.DeviceMessages.Add(str2);
                    // Only the first reply changes the timeout. For example, Search(800, 200,
                    // false) waits 800 ms for any answer, then stops once 200 ms pass with no new
                    // reply.
                    if (this.m_PointList.Count == 1)
                    {
                        if (isquick)
                        {
                            break;
                        }
                        Udpclient.ReceiveTimeout = (timeout > 0) ? timeout : 100;
                    }
                }
            }
            catch (SocketException)
            {
                this.m_PointList.Clear();
                this.DeviceMessages.Clear();
            }
            finally
            {
                this.IsSearching = false;
                Udpclient.Close();
            }
            return this.m_PointList.ToArray();
        }
        /// <summary>
        /// An empty or null deviceIp is sent as 0.0.0.0. Socket errors are swallowed, so the caller
        /// gets no signal that the send failed.
        /// </summary>
        public void SetTempIpByUdp(string deviceIp, string ip, string mask, string gateway)
        {
            IsSearching = true;
            try
            {
                if (string.IsNullOrEmpty(deviceIp))
                {
                    deviceIp = "0.0.0.0";
                }
                string str = string.Empty;
                if (addressIp != null)
                {
                    str = addressIp.ToString();
                }
                Udpclient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                Udpclient.Bind(str.Length < 1 ? new IPEndPoint(IPAddress.Any, 8192) : new IPEndPoint(addressIp, 8192));
                Udpclient.SendTimeout = 500;
                Udpclient.ReceiveTimeout = 1000;
                // Broadcast must be enabled on the socket before SendTo can target a broadcast
                // address.
                Udpclient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                EndPoint remotePoint = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"] ?? "255.255.255.255"), 4096);
                byte[] buffer = Protocols.CreateCmd(0, "REGIP", deviceIp + ";" + ip + ";" + mask + ";" + gateway, CommandTypes.Control);
                Udpclient.SendTo(buffer, remotePoint);
            }
            catch (SocketException)
            {
            }
            finally
            {
                IsSearching = false;
                Udpclient.Close();
            }
        }
        private void sendRCmd()
        {
            Udpclient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            // The BroadcastAddress app setting, when present, replaces the limited broadcast
            // address 255.255.255.255.
            EndPoint remotePoint = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"] ?? "255.255.255.255"), 4096);
            byte[] buffer = new byte[] { 2, 0x4C, 13 };
            Udpclient.SendTo(buffer, remotePoint);
        }
        /// <summary>
        /// Accepts a datagram only if it is 3 to 14 bytes long and its first byte is below 15. The
        /// message is the ASCII text between the first and last bytes, so a 10-byte reply gives 8
        /// characters. A receive timeout throws SocketException, and the method then returns false.
        /// </summary>
        private bool SearchByUdp(out EndPoint p, out string message)
        {
            EndPoint remotePoint = new IPEndPoint(IPAddress.Any, 0);
            byte[] buffer = new byte[0x400];
            message = string.Empty;
            try
            {
                int num = Udpclient.ReceiveFrom(buffer, ref remotePoint);
                p = remotePoint;
                if (((num < 3) || (num > 14)) || (buffer[0] >= 15))
                {
                    return false;
                }
                message = Encoding.ASCII.GetString(buffer, 1, num - 2);
                return true;
            }
            catch (SocketException)
            {
                // Out parameters must be assigned on every path, so p gets the placeholder
                // endpoint.
                p = remotePoint;
                return false;
            }
        }

    }
}
