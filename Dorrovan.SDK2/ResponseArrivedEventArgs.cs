/*
 * Event argument types. One carries a ResponseType with an optional stream and raw bytes, and
 * through its second constructor an image speed; the other carries a progress value.
 */
using System;
using System.IO;

namespace Dorrovan.SDK2
{
    /// <summary>
    /// 数据包事件
    /// </summary>
    public class ResponseArrivedEventArgs : EventArgs
    {

        /// <summary>
        /// ImageSpeed stays 0 with this constructor.
        /// </summary>
        public ResponseArrivedEventArgs(ResponseType type, MemoryStream dataStream, Byte[] message)
        {
            this.Type = type;
            this.StreamData = dataStream;
            this.Message = message;

        }

        public ResponseArrivedEventArgs(ResponseType type, MemoryStream dataStream, Byte[] message, double imageSpeed)
        {
            this.Type = type;
            this.StreamData = dataStream;
            this.Message = message;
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
        public Byte[] Message { get; set; }

        /// <summary>
        /// 图像采集速度
        /// </summary>
        public double ImageSpeed { get; set; }
    }

    public class ProcessIncreasedEventArgs : EventArgs
    {
        /// <summary>
        /// SerSystem's YMODEM transfer reports 0, 10, then 10 + 70 × sent / total blocks after each
        /// block, then 90.
        /// </summary>
        public int NValue { get; private set; }
        public ProcessIncreasedEventArgs(int nValue)
        {
            NValue = nValue;
        }
    }
}
