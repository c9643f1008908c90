using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Dorrovan.SDK
{
    /// <summary>
    /// 工具类
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// 字节数组转换为16进制字符串: {0x0A, 0xFF} gives "0A FF".
        /// </summary>
        public static string BytesToHex(byte[] bytes)
        {
            return BytesToHex(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// bytes[index] through bytes[index + count - 1] as space-separated hex pairs.
        /// </summary>
        public static string BytesToHex(byte[] bytes, int index, int count)
        {
            var builder = new StringBuilder(count * 3);
            for (int i = index; i < index + count; i++)
                builder.Append(bytes[i].ToString("X2")).Append(' ');
            return builder.ToString().Trim();
        }

        /// <summary>
        /// Each byte becomes the char with the same code. count is an end index: index 2 and count
        /// 5 read bytes 2, 3 and 4.
        /// </summary>
        public static string BytesToCharString(byte[] bytes, int index, int count)
        {
            var builder = new StringBuilder();
            for (int i = index; i < count; i++)
                builder.Append((char)bytes[i]);
            return builder.ToString();
        }

        /// <summary>
        /// 16进制字符串转换为字符串: unseparated pairs, a trailing odd digit is ignored and 00
        /// becomes a space.
        /// </summary>
        public static string HexToStr(string strHex)
        {
            var builder = new StringBuilder();
            for (int i = 0; i + 1 < strHex.Length; i += 2)
            {
                byte value = Convert.ToByte(strHex.Substring(i, 2), 16);
                builder.Append(value == 0 ? ' ' : (char)value);
            }
            return builder.ToString();
        }

        /// <summary>
        /// 获取字符串字节流: one byte per char, chars above 255 become 0xFF; an empty string gives
        /// one zero byte.
        /// </summary>
        public static byte[] Getbytes(string str)
        {
            if (str.Length == 0)
                return new byte[1];
            return str.Select(t => t <= 255 ? (byte)t : (byte)0xff).ToArray();
        }

        /// <summary>
        /// True when tag stands in bytes from index on; false when it runs past the end.
        /// </summary>
        public static bool IsBytesInIndex(byte[] bytes, int index, byte[] tag)
        {
            if (index < 0 || index + tag.Length > bytes.Length)
                return false;
            for (int i = 0; i < tag.Length; i++)
                if (bytes[index + i] != tag[i])
                    return false;
            return true;
        }

        /// <summary>
        /// 从文件流中生成DataTable: GB2312 CSV; the first line is the header and must have at least
        /// 11 columns (else an empty table). Fields are split on every comma and trimmed; a short
        /// row throws.
        /// </summary>
        public static DataTable StringToDataTable(Stream fs)
        {
            DataTable dt = new DataTable();
            using (StreamReader sr = new StreamReader(fs, Encoding.GetEncoding("GB2312")))
            {
                string nextLine = sr.ReadLine();
                if (nextLine == null || nextLine.Split(',').Length < 11)
                    return dt;
                foreach (var head in nextLine.Split(','))
                    dt.Columns.Add(new DataColumn(head));
                while ((nextLine = sr.ReadLine()) != null)
                {
                    string[] tableValue = nextLine.Split(',');
                    if (tableValue.Length < dt.Columns.Count)
                        throw new ArgumentException("Error Message in Line " + (dt.Rows.Count + 1) + "。End Parse!");
                    dt.Rows.Add(tableValue.Take(dt.Columns.Count).Select(v => (object)v.Trim()).ToArray());
                }
            }
            return dt;
        }

        /// <summary>
        /// 转义筛选表达式中的字符串值: a'b becomes a''b.
        /// </summary>
        private static string EscapeFilterValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 通过FullTag取值: the columnName field of the first row whose FullTag is cmd, else "".
        /// </summary>
        public static string GetTableResult(DataTable dataTable, string cmd, string columnName)
        {
            try
            {
                DataRow[] selectRows = dataTable.Select(string.Format("(FullTag = '{0}')", EscapeFilterValue(cmd)));
                return selectRows.Length > 0 ? selectRows[0][columnName].ToString() : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 版本比较: drops the first character, then compares dot-separated integers from the left
        /// ("V1.2.10" against "V1.2.9" gives 1). An empty version1 or a non-numeric part gives 0.
        /// </summary>
        public static int CompareVersion(string version1, string version2)
        {
            if (string.IsNullOrEmpty(version1))
                return 0;
            string[] parts1 = version1.Substring(1).Split('.');
            string[] parts2 = version2.Substring(1).Split('.');
            for (int i = 0; i < parts1.Length; i++)
            {
                if (i >= parts2.Length || !int.TryParse(parts1[i], out int a) || !int.TryParse(parts2[i], out int b))
                    return 0;
                if (a != b)
                    return a > b ? 1 : -1;
            }
            return 0;
        }
    }
}
