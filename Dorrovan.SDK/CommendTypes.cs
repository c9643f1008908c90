/*
 * Enumerates the command kinds and the transport kinds a device link can use.
 */
namespace Dorrovan.SDK
{
    public enum CommendTypes
    {
        Menu, //菜单命令
        Read, //读图
        Get,
        Control,
        Download, //下载
        T,
        WCommand
    }

    enum ConnectType
    {
        None,
        SerialPort,
        TcpSocket,
        Tcpclient
    }
}
