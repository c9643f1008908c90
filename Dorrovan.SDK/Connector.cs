using System.IO.Ports;

namespace Dorrovan.SDK
{
    /// <summary>
    /// 连接设置
    /// </summary>
    public class Connector
    {
        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate;

        /// <summary>
        /// 数据位
        /// </summary>
        public int DataBits;

        /// <summary>
        /// 停止位
        /// </summary>
        public StopBits StopBits;

        /// <summary>
        /// 校验位
        /// </summary>
        public Parity Parity;

        /// <summary>
        /// IP
        /// </summary>
        public string IP;

        /// <summary>
        /// 掩码
        /// </summary>
        public string Mask;

        public Connector(int baudRate, int dataBits, StopBits stopBits, Parity parity, string ip, string mask)
        {
            BaudRate = baudRate;
            DataBits = dataBits;
            StopBits = stopBits;
            Parity = parity;
            IP = ip;
            Mask = mask;
        }
    }
}
