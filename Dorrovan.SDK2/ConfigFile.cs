/*
 * Holds one loaded configuration: a parameter table, a list of raw configuration lines, and set
 * names keyed by integer. The constructor stores the three references exactly as passed.
 */
using System.Collections.Generic;
using System.Data;

namespace Dorrovan.SDK2
{
    /// <summary>
    /// 配置文件类
    /// </summary>
    public class ConfigFile
    {
        /// <summary>
        /// 参数表
        /// </summary>
        public DataTable MTable;

        /// <summary>
        /// 配置表
        /// </summary>
        public List<string> DList;

        /// <summary>
        /// 配置集名称
        /// </summary>
        public Dictionary<int, string> SetNames;

        public ConfigFile(DataTable table,List<string> list,Dictionary<int, string> names)
        {
            MTable = table;
            DList = list;
            SetNames = names;
        }
    }
}
