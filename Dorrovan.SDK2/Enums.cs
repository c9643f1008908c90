/*
 * Public enums for connection state, the kind of data a ResponseArrivedEventArgs carries and
 * device models, plus an internal transport kind. Inside SerSystem, a nested enum with the same
 * name and members is used instead of this one.
 */
namespace Dorrovan.SDK2
{
    public enum ConnectionState
    {
        Connected,
        Connecting,
        Disconnected,
        Disconnecting
    }

    public enum ResponseType
    {
        /// <summary>
        /// 图像流数据
        /// </summary>
        Image,

        /// <summary>
        /// 错误消息
        /// </summary>
        ErrorMessage,

        /// <summary>
        /// 一维码数据
        /// </summary>
        BarCodeImage,

        /// <summary>
        /// 原始数据
        /// </summary>
        RAW,


        /// <summary>
        /// 指令返回值
        /// </summary>
        Message,

        /// <summary>
        /// 表示类中读取结束
        /// </summary>
        END
    }

    internal enum ConnectType
    {
        None,
        SerialPort,
        TcpSocket,
        Tcpclient
    }

    public enum DeviceNames
    {
        FS39,
        FS56,
        FS76,
        FV100,
        FV200,
        FV300,
        FV400,
        FV500,
        FV50,
        FV30,
        Control,
        Control_S,
        Control_O,
        FS36N,
        FV200_HV,
        FV300_HV,
        FV400_HV
    }
}
