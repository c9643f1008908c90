using System.IO;

namespace LanlaRa
{
    /// <summary>
    /// 文件帮助方法
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 流保存为文件: writes the whole stream, whatever its position, replacing the file.
        /// </summary>
        public static void StreamToFile(MemoryStream stream, string fileName)
        {
            File.WriteAllBytes(fileName, stream.ToArray());
        }
    }
}
