using System;
using System.IO;

namespace Dorrovan.SDK
{
    /// <summary>
    /// 数据包事件
    /// </summary>
    public class ResponseArrivedEventArgs : EventArgs
    {
        public ResponseArrivedEventArgs(ResponseType type, MemoryStream dataStream, byte[] message)
        {
            this.Type = type;
            this.StreamData = dataStream;
            this.Message = message;
        }

        public ResponseArrivedEventArgs(ResponseType type, MemoryStream dataStream, byte[] message, double imageSpeed)
            : this(type, dataStream, message)
        {
            this.ImageSpeed = imageSpeed;
        }

        /// <summary>
        /// 数据包类型
        /// </summary>
        public ResponseType Type { get; set; }

        /// <summary>
        /// 数据源
        /// </summary>
        public MemoryStream StreamData { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public byte[] Message { get; set; }

        /// <summary>
        /// 图像采集速度
        /// </summary>
        public double ImageSpeed { get; set; }
    }

    /// <summary>
    /// Firmware transfer progress: 0 at start, 10 after the header, up to 80 across the data, then 90.
    /// </summary>
    public class ProcessIncreasedEventArgs : EventArgs
    {
        public int NValue { get; private set; }
        public ProcessIncreasedEventArgs(int nValue)
        {
            NValue = nValue;
        }
    }
}
