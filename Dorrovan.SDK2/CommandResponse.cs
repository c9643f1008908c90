/*
 * Turns a device's reply to a command into a result object: an integer code where -2 means the
 * send failed and -1 means no reply came back, plus the reply text and the time it took. The (int,
 * string, TimeSpan) constructor passes the raw reply to ParseResponse. ParseResponse reads a
 * length-prefixed frame that starts with ACK or NAK and ends with CR, and splits it into state,
 * type and payload. The (string, int, string, TimeSpan) constructor instead branches on the
 * caller's command type and checks a fixed reply shape for R, G, T and any other type. Both paths
 * copy the reply bytes into SteamDate and end with Result 1 for an accepted reply or 0 for a
 * rejected one.
 */
using System;
using System.IO;

namespace Dorrovan.SDK2
{
    /// <summary>
    /// 命令响应
    /// </summary>
    public class CommandResponse
    {
        #region Property

        /// <summary>
        /// 响应值
        /// </summary>
        public string Value { get; private set; } = string.Empty;

        /// <summary>
        /// Payload between the command type character and the trailing CR. Only ParseResponse sets
        /// it, and only when the frame carries more than state and type.
        /// </summary>
        public string FullValue { get; private set; } = string.Empty;

        /// <summary>
        /// 读取结果
        /// </summary>
        public int Result { get; private set; } = -2;

        /// <summary>
        /// 命令成功执行
        /// </summary>
        public bool IsSuccess;

        /// <summary>
        /// The single character that follows the length field of a framed reply. Only ParseResponse
        /// sets it; the other constructors leave it empty.
        /// </summary>
        public string State { get; private set; } = string.Empty;

        /// <summary>
        /// 指令类型
        /// </summary>
        public string Type { get; private set; } = string.Empty;

        /// <summary>
        /// Holds the reply converted by CommonUtils.Getbytes, rewound to position 0 so readers
        /// start at the first byte. It stays null on the -2 and -1 paths and in the result-only
        /// constructor.
        /// </summary>
        public MemoryStream SteamDate { get; private set; }

        /// <summary>
        /// 消耗时间
        /// </summary>
        public TimeSpan CommandTime { get; private set; } = new TimeSpan();

        #endregion

        #region Constructors

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="result">响应结果</param>
        /// <param name="ts">消耗时间</param>
        public CommandResponse(int result, TimeSpan ts)
        {
            this.SteamDate = null;
            this.Result = result;
            this.CommandTime = ts;

            // Only -2 and -1 get a message. Any other result leaves Value, State and Type empty.
            if (result == -2)
            {
                this.Value = "Data send failure ";//数据未发送成功
            }
            else if (result == -1)
            {
                this.Value = "No return data received"; //无返回信息
            }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="result">响应结果</param>
        /// <param name="data">数据</param>
        /// <param name="ts">消耗时间</param>
        public CommandResponse(int result, string data, TimeSpan ts)
        {
            this.Result = result;
            this.CommandTime = ts;
            // Result is set before parsing so that -2 and -1 survive. ParseResponse only
            // overwrites Result when result is 0 or more, or below -2.
            ParseResponse(result, data);//解析
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="cmdtype">指令类型</param>
        /// <param name="result">响应结果</param>
        /// <param name="data">数据</param>
        /// <param name="ts">消耗时间</param>
        public CommandResponse(string cmdtype, int result, string data, TimeSpan ts)
        {
            // Result keeps -2 or -1 on those paths and becomes 0 or 1 below.
            this.Result = result;
            this.CommandTime = ts;
            if (result == -2)
            {
                this.Value = "Data send failure ";
            }
            else if (result == -1)
            {
                this.Value = "No return data received";
            }
            else if (result >= 0)
            {
                // The reply bytes are stored for every non-negative result before any shape check,
                // so a rejected reply can still be read from SteamDate.
                this.SteamDate = new MemoryStream();
                byte[] code = CommonUtils.Getbytes(data);
                SteamDate.Write(code, 0, code.Length);
                SteamDate.Seek(0, SeekOrigin.Begin);
                this.Type = cmdtype;

                // Only the first character of cmdtype picks the branch, so every type that begins
                // with R takes this path.
                if (cmdtype.StartsWith("R"))
                {
                    // An R reply must be exactly FullTagLength + 10 characters long, start with
                    // ACK and end with CR; anything else is rejected with Result 0.
                    if (data.Length != Protocols.FullTagLength + 10 || data[data.Length - 1] != '\r' || !data.StartsWith("\x06"))
                    {
                        this.Result = 0;
                        this.Value = "Data parsing failure ";
                    }
                    else if (data.StartsWith("\x06"))
                    {
                        String _Value = "";
                        byte index = 0;
                        // Skipping the ACK and the FullTag leaves 10 - 1 = 9 characters. The last
                        // of them is the CR checked above, and index != data1.Length excludes it.
                        String data1 = data.Substring(Protocols.FullTagLength + 1);
                        foreach (char c in data1)
                        {
                            index += 1;
                            // Of the first 8 characters, only codes 2 to 126 are kept, so control
                            // characters 0 and 1 and codes 127 and above are dropped from Value.
                            if (c < 127 && c > 1 && index != data1.Length)

                            {
                                _Value += c.ToString();
                            }
                        }
                        this.Value = _Value;
                        this.Result = 1;
                    }
                    else
                    {
                        this.Result = 0;
                        this.Value = "Data parsing failure ";
                    }
                }

                else if (cmdtype.StartsWith("G"))
                {
                    // A G reply counts as a successful setting only when it is framed by ACK and
                    // CR. Value is the text between them, and IsSuccess is set only on this path.
                    if (data.StartsWith("\x06") && data.EndsWith("\x0D"))
                    {
                        this.Value = data.Substring(1, data.Length - 2);
                        this.Result = 1;
                        IsSuccess = true;
                    }
                    else if (data.StartsWith("\x15") && data.EndsWith("\x0D"))
                    {
                        // A NAK-framed G reply is a refused setting, not a parse error. Result is
                        // still 0 and the message replaces Value.
                        this.Result = 0;
                        this.Value = "The current communication mode or device working state only supports code reading, and does not support setting|\n ";
                    }
                    else
                    {
                        this.Result = 0;
                        this.Value = "Data parsing failure|data:\n " + data;
                    }
                }
                else if (cmdtype.StartsWith("T"))
                {
                    // ACK and NAK both give Result 1. The first and last characters are dropped
                    // without checking the terminator; a lone ACK or NAK gives an empty Value.
                    if (data.StartsWith("\x06") || data.StartsWith("\x15"))
                    {
                        this.Value = data.Substring(1, Math.Max(0, data.Length - 2));
                        this.Result = 1;
                    }
                    else
                    {
                        this.Result = 0;
                        this.Value = "Data parsing failure ";
                    };
                }
                else
                {
                    // Other types look only at the first character. Value records it as the
                    // two-digit hex text "06" or "15", and both give Result 1.
                    if (data.StartsWith("\x06"))
                    {
                        this.Value = "06";
                        this.Result = 1;
                    }
                    else if (data.StartsWith("\x15"))
                    {
                        this.Value = "15";
                        this.Result = 1;
                    }
                    else
                    {
                        this.Result = 0;
                        this.Value = "Data parsing failure ";
                    }
                }
            }
            else
            {
                // Reached only when result is below -2, for example -3, which is treated as a
                // parse failure.
                this.Result = 0;
                this.Value = "Data parsing failure ";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 解析响应
        /// </summary>
        /// <param name="result">响应结果</param>
        /// <param name="data">数据</param>
        private Boolean ParseResponse(int result, string data)
        {
            if (result == -2)
            {
                this.Value = "Data send failure ";
                return false;
            }
            else if (result == -1)
            {
                this.Value = "No return data received";
                return false;
            }
            else if (result >= 0)
            {
                // Result is set to 1 first and reset to 0 on each rejection below, so a caller
                // never sees the raw non-negative code.
                this.Result = 1;
                this.SteamDate = new MemoryStream();
                // An empty reply becomes the single byte 0, so code[0] exists and fails the check
                // below, giving Result 0 with an empty Value.
                byte[] code = CommonUtils.Getbytes(data);
                SteamDate.Write(code, 0, code.Length);
                SteamDate.Seek(0, SeekOrigin.Begin);

                // The frame is ACK or NAK, then a length field, then the state character, the type
                // character, an optional payload and a final CR.
                if ((code[0] == 0x06 || code[0] == 0x15) && code[code.Length - 1] == '\r')
                {
                    int len;
                    int start;
                    // A length field byte of 3 to 127 is the length itself. 0x81 means one length
                    // byte follows, and 0x82 means two bytes follow, high byte first. Every other
                    // value is rejected.
                    if (code[1] > 0x02 && code[1] <= 127)
                    {
                        len = code[1];
                        start = 2;
                    }
                    else if (code[1] == 0x81)
                    {
                        len = code[2];
                        start = 3;
                    }
                    else if (code[1] == 0x82)
                    {
                        // For example, 0x82 0x01 0x04 gives len = 1 * 256 + 4 = 260, with the
                        // state character at offset 4.
                        len = code[2] * 256 + code[3];
                        start = 4;
                    }
                    else
                    {
                        this.Result = 0;
                        this.Value = "length Format Error";
                        return false;
                    }

                    // len counts every byte after the length field, including state, type and CR.
                    // Bytes 06 05 'S' 'G' 'A' 'B' 0D have len 5 and start 2, so the total of 7
                    // matches.
                    if (code.Length != len + start)
                    {
                        this.Result = 0;
                        this.Value = "length Error";
                        return false;
                    }


                    // Indexing the string at the same offsets as the byte array is valid because
                    // Getbytes maps each character to exactly one byte.
                    this.State = data.Substring(start, 1); //state
                    this.Type = data.Substring(start + 1, 1);  //cmdType;
                    start += 2;

                    // With len 3 the frame holds only state, type and CR. FullValue stays empty
                    // and IsSuccess stays false, even for an ACK frame.
                    if (len == 3)
                    {
                        return true;
                    }

                    // Takes everything after the type character except the final CR; in the 7-byte
                    // example above FullValue is "AB".
                    this.FullValue = data.Substring(start, data.Length - start - 1);//FullValue
                    // IsSuccess follows the first byte only: true for ACK and false for NAK,
                    // whatever the state character says.
                    IsSuccess = data[0] == 0x06;

                    switch (this.Type)
                    {
                        // R and M replies drop the first 6 payload characters, so "123456ABC"
                        // gives "ABC". A payload of 6 characters or fewer gives an empty Value.
                        case "R":
                            if (this.FullValue.Length > 6)
                                this.Value = this.FullValue.Substring(6, this.FullValue.Length - 6); //Value
                            else
                                this.Value = string.Empty;
                            break;
                        // Every other type, including unknown ones, passes the whole payload
                        // through as Value.
                        case "G":
                            this.Value = this.FullValue;
                            break;
                        case "M":
                            if (this.FullValue.Length > 6)
                                this.Value = this.FullValue.Substring(6, this.FullValue.Length - 6); //Value
                            else
                                this.Value = string.Empty;
                            break;
                        case "C":
                            this.Value = this.FullValue;
                            break;
                        case "B":
                            this.Value = this.FullValue;
                            break;
                        case "T":
                            this.Value = this.FullValue;
                            break;
                        default:
                            this.Value = this.FullValue;
                            break;
                    }
                }
                else
                {
                    this.Result = 0;
                    this.Value = "";
                    return false;
                }
            }
            else
            {
                this.Result = 0;
                this.Value = "Data parsing failure ";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one line with every parsed field, showing FullValue under the name Content.
        /// </summary>
        public override String ToString()
        {
            return string.Format("Result={0};SuccessSet={1};cmdType={2};state={3};Content={4};Value={5}", Result, IsSuccess, Type, State, FullValue, Value);
        }

        #endregion
    }
}
