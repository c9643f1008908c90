using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
namespace Dorrovan.SDK
{
    public class DeviceDiscover
    {
        private List<EndPoint> m_PointList = new List<EndPoint>();
        /// <summary>
        /// Static, so every instance shares it. Each operation assigns it at the start and closes
        /// it in its finally block.
        /// </summary>
        private static Socket Udpclient;
        private IPAddress addressIp;
        public bool IsSearching { get; private set; }
        public DeviceDiscover(IPAddress Localip)
        {
            this.addressIp = Localip;
        }
        /// <summary>
        /// 查找设备
        /// </summary>
        /// <returns>返回所查找到的设备列表,为空则表示没有查到设备</returns>
        public EndPoint[] Seach()
        {
            // Waits up to 800 ms for the first reply, then up to 200 ms for each further one, and
            // collects every reply.
            return Search(800, 200, false);
        }
        /// <summary>
        /// 查找设备
        /// </summary>
        /// <param name="firstTimeOut">第一次查找时的超时设定,单位毫秒</param>
        /// <param name="timeout">第二次查找时的超时设定,单位毫秒</param>
        /// <param name="isquick">是否信任第一次的查找结果并且不查找后续的结果</param>
        /// <returns></returns>
        public EndPoint[] Search(int firstTimeOut, int timeout, bool isquick)
        {
            IsSearching = true;
            try
            {
                m_PointList.Clear();

                string ip = string.Empty;
                if (addressIp != null)
                {
                    ip = addressIp.ToString();
                }
                Udpclient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // A null local address leaves ip empty, which binds to IPAddress.Any. The local
                // port is always 8192.
                Udpclient.Bind(ip.Length < 1 ? new IPEndPoint(IPAddress.Any, 8192) : new IPEndPoint(addressIp, 8192));
                Udpclient.SendTimeout = 500;
                Udpclient.ReceiveTimeout = firstTimeOut > 0 ? firstTimeOut : 100;
                sendRCmd();
                EndPoint p = null;
                // Each reply starts a new wait, and the loop ends at the first timeout or rejected
                // packet. The first reply switches the timeout from firstTimeOut to timeout, for
                // example from 800 ms to 200 ms. Values of zero or less fall back to 100 ms.
                while (SearchByUdp(out p))
                {
                    m_PointList.Add(p);
                    if (m_PointList.Count == 1)
                    {
                        if (isquick)//如果快速查找，则已经找到就可以返回
                        {
                            break;
                        }
                        Udpclient.ReceiveTimeout = timeout > 0 ? timeout : 100;
                    }
                }
            }
            catch (SocketException e)
            {
                // Any socket error discards the partial results, so the caller gets an empty
                // array.
                m_PointList.Clear();
            }
            finally
            {
                IsSearching = false;
                Udpclient.Close();
            }
            return m_PointList.ToArray();
        }
        /// <summary>
        /// 通过网络传播方式修改设备ip
        /// </summary>
        /// <param name="deviceIp">要变更的设备ip,忽略此参数请传入空字符串</param>
        /// <param name="ip">设置临时ip</param>
        /// <param name="mask">设变临时子网掩码</param>
        public void SetTempIpByUdp(string deviceIp, string ip, string mask)
        {
            IsSearching = true;
            try
            {
                #region 设置
                if (string.IsNullOrEmpty(deviceIp))
                {
                    deviceIp = "0.0.0.0";
                }
                string localIp = string.Empty;
                if (addressIp != null)
                {
                    localIp = addressIp.ToString();
                }
                Udpclient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                Udpclient.Bind(localIp.Length < 1 ? new IPEndPoint(IPAddress.Any, 8192) : new IPEndPoint(addressIp, 8192));
                Udpclient.SendTimeout = 500;
                Udpclient.ReceiveTimeout = 1000;
                Udpclient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                EndPoint p = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"] ?? "255.255.255.255"), 4096);
                var sendChar = Encoding.ASCII.GetBytes(((char)2).ToString() + deviceIp + " " + ip + " " + mask + ((char)13).ToString());
                // A SocketException is caught and ignored, so the method returns normally whether
                // or not the send happened.
                Udpclient.SendTo(sendChar, p);
                #endregion
            }
            catch (SocketException e)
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
            EndPoint p = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"] ?? "255.255.255.255"), 4096);//临时ip udp端口号
            byte[] sendChar = new byte[] { 2, 76, 13 };
            Udpclient.SendTo(sendChar, p);//发送命令，查找设备
        }
        private bool SearchByUdp(out EndPoint p)//查找设备
        {
            p = new IPEndPoint(IPAddress.Any, 0);
            byte[] recChar = new byte[1024];//接收缓存
            try
            {
                int length = Udpclient.ReceiveFrom(recChar, ref p);
                // Accepts replies of 3 to 14 bytes whose first byte is below 15. For example, a
                // 20-byte reply returns false, which also ends the loop in Search.
                if (length < 3 || length > 14 || recChar[0] >= 15)
                {
                    return false;
                }
            }
            catch (SocketException e)
            {
                return false;
            }
            return true;
        }

    }
}
