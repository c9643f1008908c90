using System;

namespace Dorrovan.SDK
{
    /// <summary>
    /// 命令响应: the reply to one command in the legacy framing (ACK or NAK, payload, CR).
    /// </summary>
    public class CommendResponse
    {
        /// <summary>
        /// 响应值
        /// </summary>
        public string Value { get; private set; } = string.Empty;

        /// <summary>
        /// 读取结果: 1 parsed, 0 not understood, -1 no reply, -2 not sent
        /// </summary>
        public int Result { get; private set; } = -2;

        /// <summary>
        /// 消耗时间
        /// </summary>
        public TimeSpan CommandTime { get; private set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="result">响应结果</param>
        /// <param name="ts">消耗时间</param>
        public CommendResponse(int result, TimeSpan ts)
        {
            this.Result = result;
            this.CommandTime = ts;
            if (result == -2)
                this.Value = "Data send failure ";//数据未发送成功
            else if (result == -1)
                this.Value = "No return data received"; //无返回信息
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="cmdStr">命令代码</param>
        /// <param name="cmdtype">指令类型</param>
        /// <param name="result">接收结果</param>
        /// <param name="data">数据</param>
        /// <param name="ts">消耗时间</param>
        public CommendResponse(string cmdStr, string cmdtype, int result, string data, TimeSpan ts)
            : this(result, ts)
        {
            if (result < 0)
                return;
            this.Result = 0;
            this.Value = "Data parsing failure ";
            if (cmdtype.StartsWith("R"))
            {
                // ACK, the 6-character tag, the value left-padded with 0x7F to 8 characters, CR.
                if (data.Length == Protocols.FullTagLength + 10 && data.StartsWith("\x06") && data[data.Length - 1] == '\r')
                {
                    string value = "";
                    foreach (char c in data.Substring(Protocols.FullTagLength + 1, 8))
                        if (c < 127 && c > 1)
                            value += c.ToString();
                    this.Value = value;
                    this.Result = 1;
                }
            }
            else if (cmdtype.StartsWith("G"))
            {
                if (data.StartsWith("\x06") && data.EndsWith("\r"))
                {
                    this.Value = data.Substring(1, data.Length - 2);
                    this.Result = 1;
                }
                else if (data.StartsWith("\x15") && data.EndsWith("\r"))
                    this.Value = "The current communication mode or device working state only supports code reading, and does not support setting|\n ";
                else
                    this.Value = "Data parsing failure|data:\n " + data;
            }
            else if (cmdtype.StartsWith("T"))
            {
                // ACK and NAK both carry the device's text.
                if (data.StartsWith("\x06") || data.StartsWith("\x15"))
                {
                    this.Value = data.Substring(1, data.Length - 2);
                    this.Result = 1;
                }
            }
            else if (data.StartsWith("\x06") || data.StartsWith("\x15"))
            {
                // Other types report only which control byte led the reply.
                this.Value = data.StartsWith("\x06") ? "06" : "15";
                this.Result = 1;
            }
        }
    }
}
