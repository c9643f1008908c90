using System.Management;

namespace Dorrovan.SDK
{
    /// <summary>
    /// 连接状态
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// 已连接
        /// </summary>
        Connected,
        
        /// <summary>
        /// 正在连接
        /// </summary>
        Connecting,
        
        /// <summary>
        /// 未连接
        /// </summary>
        Disconnected,
        
        /// <summary>
        /// 正在断开连接
        /// </summary>
        Disconnecting
    }
}
