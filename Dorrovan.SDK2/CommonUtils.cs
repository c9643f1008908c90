/*
 * Static helpers for the SDK that fall into four groups. The first reads and changes the host's
 * network adapters through WMI (Win32_NetworkAdapterConfiguration). The second converts between
 * strings, hex text, byte arrays and Base64, treating each character as one byte. The third reads
 * and writes comma-separated GB2312 files as DataTables and compares two configurations, either as
 * tables keyed by FullTag or as line lists split into '###' sections. The last compares version
 * strings. Every WMI method returns early once IsWmiOpen is false, and RecoverIP does nothing
 * while HasSetIP is false. RecoverIP expects a table shaped like GetAdapterTable's output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Data;
using System.Management;
using System.IO;
using System.IO.Ports;

namespace Dorrovan.SDK2
{
    /// <summary>
    /// 工具类
    /// </summary>
    public static class CommonUtils
    {
        #region Property

        /// <summary>
        /// Starts true and becomes false only when the WMI query in GetAdapterTable throws; nothing
        /// in this class sets it back to true.
        /// </summary>
        public static bool IsWmiOpen { get; private set; } = true;
        /// <summary>
        /// SetIPInfo sets this to true before it searches for the adapter, so it is true even when
        /// no adapter matched. RecoverIP returns at once while it is false.
        /// </summary>
        public static bool HasSetIP = false;

        #endregion

        #region IP方法
        /// <summary>
        /// 获取本机非无线网卡IP
        /// </summary>
        /// <returns></returns>
        public static IPAddress GetLocalIPAddress()
        {
            if (!IsWmiOpen)
                return null;
            // Holds at most one address per adapter that passes the filter. Only names[0] is
            // returned, which is the first such adapter in WMI enumeration order.
            List<string> names = new List<string>();
            // get local IP addresses
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            // create managementClass to get IP from NIC with IPEnabled true

            foreach (ManagementObject mo in mc.GetInstances())
            {
                string ServiceName = mo["ServiceName"] as string;
                // Adapters are skipped if their description contains "wireless", if IP is not
                // enabled, or if their service name contains any listed substring. The match
                // ignores case because both sides are lowercased.
                if (!(mo["Description"] as string).ToLower().Contains("wireless") && (bool)mo["IPEnabled"] &&
                    !ServiceName.ToLower().Contains("vmnetadapter") && !ServiceName.ToLower().Contains("ppoe") &&
                    !ServiceName.ToLower().Contains("bthpan") && !ServiceName.ToLower().Contains("tapvpn") &&
                    !ServiceName.ToLower().Contains("ndisip") && !ServiceName.ToLower().Contains("sinforvnic"))
                {
                    string[] result = mo["IPAddress"] as string[];
                    if (result != null)
                    {
                        foreach (var resu in result)
                        {
                            if (resu != "0.0.0.0")
                            {
                                names.Add(resu);
                                break;
                            }
                        }
                    }
                    mo.Dispose();
                }
            }
            // A string that does not parse gives null instead of an exception, the same as finding
            // no adapter.
            try
            {
                if (names.Count > 0)
                {
                    return IPAddress.Parse(names[0]);
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// IP转字节数组
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static byte[] IpToBytes(string ip)
        {
            byte[] result = new byte[] { 0, 0, 0, 0 };
            string[] ips = ip.Split('.');
            if (ips.Length != 4)
            {
                return result;
            }
            for (var i = 0; i < 4; i++)
            {
                // int.Parse throws on a non-numeric part. In the default unchecked context the
                // cast keeps the low 8 bits, so "300" becomes 44.
                result[i] = (byte)(int.Parse(ips[i]));
            }
            return result;
        }

        #endregion IP方法

        #region 转换方法

        /// <summary>
        /// 16进制字符串转换为字节数组
        /// </summary>
        /// <param name="str">16进制字符串</param>
        /// <returns></returns>
        public static byte[] HexToBytes(string str)
        {
            // Empty input gives an empty array. Otherwise each group split by a single space is
            // read as hex, so "0A FF 10" gives {0x0A, 0xFF, 0x10}.
            if (str.Length < 1)
            {
                return new byte[] { };
            }
            string[] ss = str.Trim().Split(' ');
            byte[] bytes = new byte[ss.Length];
            for (int i = 0; i < ss.Length; i++)
            {
                bytes[i] = Convert.ToByte(ss[i], 16);
            }

            return bytes;
        }


        /// <summary>
        /// 字节数组转换为16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string BytesToHex(byte[] bytes)
        {
            // Each byte takes three characters, two uppercase hex digits and a space, and Trim
            // removes the last space. {0x0A, 0xFF} gives "0A FF", and an empty array gives "".
            int binIndex = 0;
            int len = bytes.Length;
            char[] container = new char[len * 3];
            int count = 0, offsetIndex = 0;

            while (count < len)
            {
                string temp = bytes[binIndex + count].ToString("X2");
                container[offsetIndex] = temp[0];
                container[offsetIndex + 1] = temp[1];
                container[offsetIndex + 2] = ' ';
                count++;
                offsetIndex += 3;
            }
            string str = new string(container);
            return str.Trim();
        }

        /// <summary>
        /// Same formatting over bytes[index] to bytes[index + count - 1]; index + count must not
        /// exceed the array length.
        /// </summary>
        public static string BytesToHex(byte[] bytes, int index, int count)
        {
            char[] container = new char[count * 3];
            int currentCount = 0, offsetIndex = 0;

            while (currentCount < count)
            {
                string temp = bytes[index + currentCount].ToString("X2");
                container[offsetIndex] = temp[0];
                container[offsetIndex + 1] = temp[1];
                container[offsetIndex + 2] = ' ';
                currentCount++;
                offsetIndex += 3;
            }
            string str = new string(container);
            return str.Trim();
        }

        /// <summary>
        /// The loop stops before position count, so count acts as an end position rather than a
        /// length: (bytes, 2, 5) reads bytes 2, 3 and 4 as characters with the same codes.
        /// </summary>
        public static string BytesToCharString(byte[] bytes, int index, int count)
        {
            string result = string.Empty;
            for (int i = index; i < count; i++)
            {
                result += ((char)bytes[i]).ToString();
            }
            return result;
        }

        /// <summary>
        ///  字符串转16进制字符串
        /// </summary>
        /// <param name="temp">字符串</param>
        /// <returns>16进制字符串</returns>
        public static string StrToHex(string temp)
        {
            // Each character becomes one byte, with characters above 255 becoming 0xFF. Each byte
            // is written as two uppercase hex digits with no separator, so "A\n" gives "410A".
            string strValue = "";
            if (temp.Length > 0)
            {
                var hexBuffer = new byte[temp.Length];
                int count = 0;
                foreach (char t in temp)
                {
                    if (t <= 255)
                    {
                        hexBuffer[count++] = Convert.ToByte(t);
                    }
                    else
                    {
                        hexBuffer[count++] = 0xff;
                    }
                }
                foreach (byte by1 in hexBuffer)
                {
                    if (by1 < 16)
                        strValue += "0" + Convert.ToString(by1, 16).ToUpper();
                    else
                        strValue += Convert.ToString(by1, 16).ToUpper();
                }
            }
            return strValue;
        }

        /// <summary>
        /// 16进制字符串转换为字符串
        /// </summary>
        /// <param name="strHex"></param>
        /// <returns></returns>
        public static string HexToStr(string strHex)
        {
            // Reads two-digit pairs from the start, so a trailing odd digit is ignored, and input
            // of fewer than 2 characters gives "". A zero byte becomes a space, so "4100" gives "A
            // ".
            string valueStr = "";
            if (strHex.Length > 1)
            {
                string[] strArr = new string[strHex.Length / 2];
                var value = new byte[strArr.Length];

                for (int i = 0; i < strArr.Length; i++)
                {
                    strArr[i] = strHex.Substring(i * 2, 2);
                    value[i] = Convert.ToByte(strArr[i], 16);
                    if (value[i] == 0)
                    {
                        value[i] = 32;
                    }
                }
                valueStr = value.Aggregate(valueStr, (current, t) => current + ((char)t).ToString());
            }
            return valueStr;
        }

        /// <summary>
        /// 获取字符串字节流
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] Getbytes(string str)
        {
            // An empty string gives a one-byte array holding 0 rather than an empty array, so a
            // caller that reads index 0, as CommandResponse does, sees a zero byte.
            if (str.Length == 0)
            {
                return new byte[1];
            }
            else
            {
                var bytes = new byte[str.Length];
                int count = 0;
                foreach (char t in str)
                {
                    if (t <= 255)
                    {
                        bytes[count++] = Convert.ToByte(t);
                    }
                    else
                    {
                        // Only characters 0 to 255 convert one-to-one. Anything above becomes 0xFF
                        // and cannot be recovered from the bytes.
                        bytes[count++] = 0xff;
                    }
                }
                return bytes;
            }
        }

        /// <summary>
        /// Base64转换为字符串
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string Base64ToString(string cmd)
        {
            string strCmd = string.Empty;
            if (cmd.Length > 0)
            {
                // Each decoded byte becomes the character with the same code, which reverses
                // StringtoBase64 for characters 0 to 255. Invalid Base64 throws FormatException,
                // which ReadDSet catches.
                byte[] b64Cmd = Convert.FromBase64String(cmd);
                foreach (byte t in b64Cmd)
                {
                    strCmd += ((char)t).ToString();
                }
            }
            return strCmd;
        }

        /// <summary>
        /// 字符串转Base64
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string StringtoBase64(string cmd)
        {
            // Uses the same one-byte-per-character mapping as Getbytes before encoding: "AB"
            // becomes bytes 0x41 0x42 and then "QUI=". An empty string gives an empty string.
            string b64Cmd = string.Empty;
            if (cmd.Length > 0)
            {
                var value = new byte[cmd.Length];
                int count = 0;
                foreach (char t in cmd)
                {
                    if (t <= 255)
                    {
                        value[count++] = Convert.ToByte(t);
                    }
                    else
                    {
                        value[count++] = 0xff;
                    }
                }
                b64Cmd = Convert.ToBase64String(value);
            }
            return b64Cmd;
        }

        #endregion

        #region 配置处理方法

        /// <summary>
        /// 从文件流中生成DataTable
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static DataTable StringToDataTable(Stream fs)
        {
            // Reads GB2312 text line by line. The first line gives the column names, and every
            // later line becomes one row of string fields.
            Encoding encoding = Encoding.GetEncoding("GB2312");
            DataTable dt = new DataTable();
            StreamReader sr = new StreamReader(fs, encoding);
            string NextLine;
            string[] tableHead, tableValue;
            int columnCount = 0;
            bool IsHead = true;
            // 先逐行读入，直到结束
            while ((NextLine = sr.ReadLine()) != null) // 循环直到读完 
            {
                if (IsHead)
                {
                    tableHead = NextLine.Split(','); //第一行为列头，根据,进行分割
                    // A header with fewer than 11 comma-separated names gives a new empty table,
                    // and no rows are read.
                    if (tableHead.Length < 11)
                    {
                        return new DataTable();
                    }
                    IsHead = false;
                    columnCount = tableHead.Length;

                    //创建列  
                    for (int i = 0; i < columnCount; i++)
                    {
                        DataColumn dc = new DataColumn(tableHead[i]);
                        dt.Columns.Add(dc);
                    }
                    continue;
                }

                // Fields are split on every comma and quotes are not interpreted, so a field
                // quoted by SaveCsv because it holds a comma is read back as several fields.
                tableValue = NextLine.Split(','); //第n行为内容，根据,进行分割
                DataRow dr = dt.NewRow();

                if (tableValue.Length < columnCount)
                {
                    // A short line throws. dt.Rows.Count + 1 is the 1-based number of this data
                    // line, not counting the header. Fields beyond the header count are ignored.
                    throw new ArgumentException("Error Message in Line " + (dt.Rows.Count + 1) + "。End Parse!");
                }

                for (int j = 0; j < columnCount; j++)
                {
                    dr[j] = tableValue[j].Trim();
                }

                dt.Rows.Add(dr);
            }
            sr.Close();
            return dt;
        }

        /// <summary>
        /// 转义筛选表达式中的字符串值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeFilterValue(object value)
        {
            // Doubles single quotes so the value can sit inside '...' in a DataTable.Select
            // filter: O'Neil becomes O''Neil. A null value becomes an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 通过列别名查询结果
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="cnKnown"></param>
        /// <param name="value"></param>
        /// <param name="cnSeek"></param>
        /// <returns></returns>
        public static string GetTableResult(DataTable dt, string cnKnown, string value, string cnSeek)
        {
            // Only the value is escaped; the column name cnKnown is put into the filter as given.
            // A missing column, a bad filter or no matching row all give "". With several matches
            // the first row wins.
            string where = string.Format("({0} = '{1}')", cnKnown, EscapeFilterValue(value));
            string result = string.Empty;

            try
            {
                DataRow[] selectRows = dt.Select(where);
                if (selectRows.Count() > 0)
                {
                    result = selectRows[0][cnSeek].ToString();
                }
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// 通过FullTag取值
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="cmd"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static string GetTableResult(DataTable dataTable, string cmd, string columnName)
        {
            // Same lookup with the key column fixed to FullTag. columnName picks which field of
            // the first matching row is returned.
            string where = string.Format("({0} = '{1}')", "FullTag", EscapeFilterValue(cmd));
            string result = string.Empty;

            try
            {
                DataRow[] selectRows = dataTable.Select(where);
                if (selectRows.Count() > 0)
                {
                    result = selectRows[0][columnName].ToString();
                }
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// 求可配参数交集
        /// </summary>
        /// <param name="dataTable1"></param>
        /// <param name="dataTable2"></param>
        /// <returns></returns>
        public static DataTable GetEffTable(DataTable dataTable1, DataTable dataTable2)
        {
            DataTable resultTable = new DataTable();
            // Clone copies only the schema, so the result starts with table1's columns and no
            // rows.
            resultTable = dataTable1.Clone();
            DataTable dt_t = dataTable2.Copy();
            foreach (DataRow dr in dataTable1.Rows)
            {
                // A row of table1 is kept when table2 has a row with the same FullTag, ValueRange,
                // CmdType, FullTagCh and ValueRefKey and Set_Get 0. The Value column is not
                // compared.
                string where = string.Format("FullTag='{0}' and ValueRange='{1}'and CmdType='{2}'and FullTagCh='{3}' and ValueRefKey='{4}'and Set_Get=0",
                    EscapeFilterValue(dr["FullTag"]), EscapeFilterValue(dr["ValueRange"]), EscapeFilterValue(dr["CmdType"]), EscapeFilterValue(dr["FullTagCh"]), EscapeFilterValue(dr["ValueRefKey"]));
                if (dt_t.Select(where).Count() > 0)
                {
                    resultTable.Rows.Add(dr.ItemArray);
                }
            }
            return resultTable;
        }

        /// <summary>
        /// 求可配参数差集
        /// </summary>
        /// <param name="dataTable1"></param>
        /// <param name="dataTable2"></param>
        /// <returns></returns>
        public static DataTable GetDiffTable(DataTable dataTable1, DataTable dataTable2)
        {
            DataTable resultTable = new DataTable();
            resultTable = dataTable1.Clone();
            DataTable dt_t = dataTable2.Copy();
            foreach (DataRow dr in dataTable1.Rows)
            {
                // The filter is the same as in GetEffTable plus Value<>. A table1 row is kept only
                // when a matching settable row in table2 holds a different value. Rows missing
                // from table2 are not included.
                string where = string.Format("FullTag='{0}' and ValueRange='{1}'and CmdType='{2}'and FullTagCh='{3}' and ValueRefKey='{4}'and Set_Get=0 and Value<>'{5}'"
                    , EscapeFilterValue(dr["FullTag"]), EscapeFilterValue(dr["ValueRange"]), EscapeFilterValue(dr["CmdType"]), EscapeFilterValue(dr["FullTagCh"]), EscapeFilterValue(dr["ValueRefKey"]), EscapeFilterValue(dr["Value"]));
                if (dt_t.Select(where).Count() > 0)
                {
                    resultTable.Rows.Add(dr.ItemArray);
                }
            }
            return resultTable;
        }

        /// <summary>
        /// 获取Dictionary差集
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetDiffList(List<string> list1, List<string> list2)
        {
            string key = string.Empty;
            Dictionary<string, string> difflist = new Dictionary<string, string>();
            foreach (string name in list1)
            {
                // A line starting with "###" names a section, and its key is the line with spaces
                // removed, minus the "###". Duplicate keys in list1 make Dictionary.Add throw.
                if (name.StartsWith("###"))
                {
                    key = name.Replace(" ", "").Substring(3);
                    string result1 = string.Empty;
                    string result2 = string.Empty;
                    // For list1 ["### A", "QUI="] and list2 ["###A", "QUM="], key A gives "AB"
                    // against "AC", so the result is {A: "AB"}. A key missing from list2 is also
                    // added with its list1 value.
                    if (ReadDSet(list1, key, ref result1))
                    {
                        if (ReadDSet(list2, key, ref result2))
                        {
                            if (result1 != result2)
                            {
                                difflist.Add(key, result1);
                            }
                        }
                        else
                        {
                            difflist.Add(key, result1);
                        }
                    }
                }
            }
            return difflist;
        }

        /// <summary>
        /// 获取Dictionary交集
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetEffList(List<string> list1, List<string> list2)
        {
            string key = string.Empty;
            Dictionary<string, string> difflist = new Dictionary<string, string>();
            foreach (string name in list1)
            {
                if (name.StartsWith("###"))
                {
                    // Uses the same key rule as GetDiffList, but keeps only keys found in both
                    // lists with equal decoded values. Keys missing from list2 are left out.
                    key = name.Replace(" ", "").Substring(3);
                    string result1 = string.Empty;
                    string result2 = string.Empty;
                    if (ReadDSet(list1, key, ref result1))
                    {
                        if (ReadDSet(list2, key, ref result2))
                        {
                            if (result1 == result2)
                            {
                                difflist.Add(key, result1);
                            }
                        }
                    }
                }
            }
            return difflist;
        }

        /// <summary>
        /// 从配置列表中找到相应配置
        /// </summary>
        /// <param name="list"></param>
        /// <param name="cmd"></param>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static bool ReadDSet(List<string> list, string cmd, ref string answer)
        {
            bool isSetContent = false;
            try
            {
                // Each "###" line switches whether the scan is inside the wanted section. A
                // section with no data line does not end the search, so a later section with the
                // same key can still match.
                foreach (var item in list)
                {
                    if (item.StartsWith("###"))
                    {
                        if (item.Replace(" ", "").Substring(3) == cmd)
                        {
                            isSetContent = true;
                        }
                        else
                        {
                            isSetContent = false;
                        }
                    }
                    else if (isSetContent && !item.StartsWith("#"))
                    {
                        answer = Base64ToString(item);
                        return true;
                    }
                }
                // When nothing is found, answer keeps its incoming value and the method returns
                // false. A decoding error sets answer to "" instead.
                return false;
            }
            catch
            {
                answer = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// 保存Csv
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="fullPath"></param>
        public static void SaveCsv(DataTable dt, string fullPath)
        {
            var fi = new FileInfo(fullPath);
            if (fi.Directory.Exists == false)
            {
                fi.Directory.Create();
            }
            // FileMode.Create replaces an existing file. Column names are written without quoting.
            FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("GB2312"));
            string data = "";
            //写出列名称
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                data += dt.Columns[i].ColumnName.ToString();
                if (i < dt.Columns.Count - 1)
                {
                    data += ",";
                }
            }
            sw.WriteLine(data);
            //写出各行数据
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                data = "";
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    //如果数据里有分隔符则用引号把数据包起来
                    string str = dt.Rows[i][j].ToString();
                    // Inner quotes are doubled, and the field is wrapped in quotes when it holds a
                    // comma, quote, CR or LF: a,"b becomes "a,""b".
                    str = str.Replace("\"", "\"\"");
                    if (str.Contains(',') || str.Contains('"') || str.Contains('\r') || str.Contains('\n'))
                    {
                        str = string.Format("\"{0}\"", str);
                    }
                    data += str;
                    if (j < dt.Columns.Count - 1)
                    {
                        data += ",";
                    }
                }
                sw.WriteLine(data);
            }
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// 保存Csv
        /// </summary>
        /// <param name="lists"></param>
        /// <param name="fullPath"></param>
        public static void SaveCsv(List<string> lists, string fullPath)
        {
            var fi = new FileInfo(fullPath);
            if (fi.Directory.Exists == false)
            {
                fi.Directory.Create();
            }
            // FileMode.Append creates the file if it is absent, otherwise it adds each string as
            // one line after the existing content.
            FileStream fs = new FileStream(fullPath, FileMode.Append, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("GB2312"));
            foreach (string data in lists)
            {
                sw.WriteLine(data);
            }
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// 打开Csv
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static DataTable OpenCsv(string filePath)
        {
            using FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            // Uses StringToDataTable, so the 11-column header minimum and the short-row exception
            // apply here too.
            DataTable dt = StringToDataTable(fs);
            fs.Close();
            return dt;
        }

        /// <summary>
        /// 打开Csv返回数据表和尾部列表
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fvtable"></param>
        /// <param name="fvdlist"></param>
        public static void OpenCsv(string filePath, out DataTable fvtable, out List<string> fvdlist)
        {
            DataTable csvData = new DataTable();
            List<string> fvlist = new List<string>();
            using FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            Encoding encoding = Encoding.GetEncoding("GB2312");


            StreamReader sr = new StreamReader(fs, encoding);
            string NextLine = "";
            string[] tableHead = null;
            string[] tableValue = null;
            int columnCount = 0;
            // The reader has two phases. Before the first "#" line, lines after the header become
            // table rows; that line and every later line go to fvdlist unchanged.
            bool IsHead = true;
            bool IsTable = true;
            while ((NextLine = sr.ReadLine()) != null) // 循环直到读完 
            {
                if (IsTable)
                {
                    if (IsHead)
                    {
                        // Unlike StringToDataTable, this reader sets no minimum column count for
                        // the header.
                        tableHead = NextLine.Split(','); //第一行为列头，根据,进行分割
                        IsHead = false;
                        columnCount = tableHead.Length;

                        //创建列  
                        for (int i = 0; i < columnCount; i++)
                        {
                            DataColumn dc = new DataColumn(tableHead[i]);
                            csvData.Columns.Add(dc);
                        }
                        continue;
                    }

                    if (NextLine.StartsWith("#"))
                    {
                        // The switch is one-way. Lines after the first "#" line are never parsed
                        // as rows, even if they do not start with "#".
                        IsTable = false;
                        fvlist.Add(NextLine);
                        continue;
                    }
                    else
                    {
                        tableValue = NextLine.Split(','); //第n行为内容，根据,进行分割
                        DataRow dr = csvData.NewRow();
                        // A line with fewer fields than the header throws
                        // IndexOutOfRangeException, whereas StringToDataTable throws
                        // ArgumentException in the same case.
                        for (int j = 0; j < columnCount; j++)
                        {
                            dr[j] = tableValue[j].Trim();
                        }
                        csvData.Rows.Add(dr);
                    }
                }
                else
                {
                    fvlist.Add(NextLine);
                }
            }
            fvtable = csvData;
            fvdlist = fvlist;
            fs.Close();
        }

        /// <summary>
        /// 获取本地网卡信息datatable
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAdapterTable()
        {
            DataTable netAdaptDt = new DataTable();
            // All five columns are the default string type, so the DHCPEnabled boolean is stored
            // as "True" or "False", which RecoverIP compares after lowercasing.
            DataColumn dc1 = new DataColumn("Adapter");
            DataColumn dc2 = new DataColumn("IP");
            DataColumn dc3 = new DataColumn("MSK");
            DataColumn dc4 = new DataColumn("GTW");
            DataColumn dc5 = new DataColumn("IsAutoIP");
            netAdaptDt.Columns.Add(dc1);
            netAdaptDt.Columns.Add(dc2);
            netAdaptDt.Columns.Add(dc3);
            netAdaptDt.Columns.Add(dc4);
            netAdaptDt.Columns.Add(dc5);

            if (!IsWmiOpen)
                return netAdaptDt;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    string ServiceName = mo["ServiceName"] as string;
                    string Description = mo["Description"] as string;
                    // Same service-name filter as GetLocalIPAddress, except that wireless adapters
                    // are kept here.
                    if ((bool)mo["IPEnabled"] && !ServiceName.ToLower().Contains("vmnetadapter") && !ServiceName.ToLower().Contains("ppoe") && !ServiceName.ToLower().Contains("bthpan")
                        && !ServiceName.ToLower().Contains("tapvpn") && !ServiceName.ToLower().Contains("ndisip") && !ServiceName.ToLower().Contains("sinforvnic"))
                    {
                        string[] IPAddresss = mo["IPAddress"] as string[];
                        string[] IPSubnets = mo["IPSubnet"] as string[];
                        string[] IPGateways = mo["DefaultIPGateway"] as string[];
                        // Adapters without an address or subnet array are skipped. Only the first
                        // entry of each array is stored, and GTW is "" when there is no gateway.
                        if (IPAddresss != null && IPSubnets != null)
                        {
                            DataRow dr = netAdaptDt.NewRow();
                            dr["Adapter"] = Description;
                            dr["IP"] = IPAddresss[0];
                            dr["MSK"] = IPSubnets[0];
                            if (IPGateways != null)
                            {
                                dr["GTW"] = IPGateways[0];
                            }
                            else
                            {
                                dr["GTW"] = string.Empty;
                            }
                            dr["IsAutoIP"] = mo["DHCPEnabled"];
                            netAdaptDt.Rows.Add(dr);
                        }
                    }
                }
            }
            catch
            {
                // Any failure turns WMI off for the whole class and returns the rows collected
                // before the failure.
                IsWmiOpen = false;
                return netAdaptDt;
            }
            return netAdaptDt;
        }

        /// <summary>
        /// 设置IP
        /// </summary>
        public static void SetIPInfo(string adapter, string[] ip, string[] Mask, string[] GateWay)
        {
            if (!IsWmiOpen)
            {
                return;
            }
            HasSetIP = true;
            ManagementBaseObject setIP = null;
            ManagementClass wmi = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in wmi.GetInstances())
            {
                // The adapter is matched by exact Description text among IP-enabled adapters, and
                // the break stops after the first match.
                if ((bool)mo["IPEnabled"] && (mo["Description"] as string) == adapter)
                {
                    // The static address is applied only when both ip and Mask are given. The
                    // gateway is set on its own, so either step can run alone.
                    if (ip != null && Mask != null)
                    {
                        setIP = mo.GetMethodParameters("EnableStatic");
                        setIP["IPAddress"] = ip;
                        setIP["SubnetMask"] = Mask;
                        mo.InvokeMethod("EnableStatic", setIP, null);
                    }
                    if (GateWay != null)
                    {
                        setIP = mo.GetMethodParameters("SetGateways");
                        setIP["DefaultIPGateway"] = GateWay;
                        mo.InvokeMethod("SetGateways", setIP, null);
                    };
                    break;
                }
            }
        }

        /// <summary>
        /// 恢复IP
        /// </summary>
        private static void SetAutoIP(string adapter)
        {
            if (!IsWmiOpen)
            {
                return;
            }
            ManagementClass wmi = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in wmi.GetInstances())
            {
                if ((bool)mo["IPEnabled"] && (mo["Description"] as string) == adapter)
                {
                    // Runs the four WMI methods with no arguments, in this order, ending with
                    // EnableDHCP. It acts only on the first IP-enabled adapter with a matching
                    // description.
                    mo.InvokeMethod("SetDNSServerSearchOrder", null);
                    mo.InvokeMethod("EnableStatic", null);
                    mo.InvokeMethod("SetGateways", null);
                    mo.InvokeMethod("EnableDHCP", null);
                    break;
                }
            }
        }

        /// <summary>
        /// 恢复原有ip
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="originaldt"></param>
        public static void RecoverIP(string adapter, DataTable originaldt)
        {
            if (!HasSetIP)
                return;
            foreach (DataRow dr in originaldt.Rows)
            {
                // An empty adapter string restores every row in the table; otherwise only rows
                // whose Adapter equals it are restored.
                if (adapter == string.Empty || dr.Field<string>("Adapter") == adapter)
                {
                    //Ip
                    var ip = dr.Field<string>("IP");
                    //Mask
                    var msk = dr.Field<string>("MSK");
                    //GateWay
                    var gtw = dr.Field<string>("GTW");

                    // Rows stored as "True" go back to DHCP. Others get their saved address, mask
                    // and gateway as one-element arrays, and an empty GTW is passed as [""].
                    if (dr.Field<string>("IsAutoIP").ToLower() == "true")
                    {
                        SetAutoIP(dr.Field<string>("Adapter"));
                    }
                    else
                    {
                        SetIPInfo(dr.Field<string>("Adapter"), new string[] { ip }, new string[] { msk }, new string[] { gtw });
                    }
                }
            }
        }

        /// <summary>
        /// 版本比较
        /// </summary>
        /// <param name="version1"></param>
        /// <param name="version2"></param>
        /// <returns></returns>
        public static int CompareVersion(string version1, string version2)
        {
            string _version1 = version1;
            if (_version1 != null && _version1.Length > 0)
            {
                // The first character of each string is dropped before splitting. "v1.2.10"
                // against "v1.2.9" compares 1 = 1, then 2 = 2, then 10 > 9, and returns 1.
                string[] version1Array1 = _version1.Substring(1).Split('.');
                // version2 is cut outside the try, so a null or empty version2 throws instead of
                // returning 0.
                string[] version2Array2 = version2.Substring(1).Split('.');
                for (int i = 0; i < version1Array1.Length; i++)
                {
                    try
                    {
                        int a = int.Parse(version1Array1[i]);
                        // Only version1's parts are walked. If version2 has fewer parts, or either
                        // part is not an integer, the caught exception gives 0. Extra parts in
                        // version2 are ignored.
                        int b = int.Parse(version2Array2[i]);
                        if (a > b)
                        {
                            return 1;
                        }
                        else if (a < b)
                        {
                            return -1;
                        }
                    }
                    catch
                    {
                        return 0;
                    }
                }
                return 0;
            }
            else
                return 0;
        }

        #endregion
    }
}
