/*
 * A result holds a message plus one of Success, ExitCode or Tags, depending on which constructor
 * runs. The other two keep their defaults: false, 0 and null.
 */
namespace LanlaRa
{
    /// <summary>
    /// 执行结果
    /// </summary>
    public class Result
    {
        public Result(bool success, string message)
        {
            Message = message;
            Success = success;
        }
        /// <summary>
        /// Success stays false here, so code that checks only Success sees a failure even for code
        /// 0.
        /// </summary>
        public Result(int code, string message)
        {
            Message = message;
            ExitCode = code;
        }
        public Result(string tag, string message)
        {
            Message = message;
            Tags = tag;
        }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 退出代码
        /// </summary>
        public int ExitCode { get; set; }
         /// <summary>
        /// 标签
        /// </summary>
        public string Tags { get; set; }
    }

}
