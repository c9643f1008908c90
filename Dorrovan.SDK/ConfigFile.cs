using System.Collections.Generic;
using System.Data;

namespace Dorrovan.SDK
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

        /// <summary>
        /// 1 when the config text starts with its "Tag" header, 2 when a line precedes it.
        /// </summary>
        public int Version;

        public ConfigFile(DataTable table, List<string> list, Dictionary<int, string> names)
        {
            MTable = table;
            DList = list;
            SetNames = names;
        }
    }
}
