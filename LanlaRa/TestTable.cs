using System;
using System.Collections.Generic;

namespace LanlaRa
{
    /// <summary>
    /// 测试表: a named list of test items, run in order by AutoTestSystem. A table file is this
    /// class written by XmlSerializer.
    /// </summary>
    [Serializable]
    public class TestTable
    {
        public string TestName { get; set; }
        public List<TestItem> items { get; set; } = new List<TestItem>();
    }

    /// <summary>
    /// 测试项: its actions run in order until one sets a result.
    /// </summary>
    [Serializable]
    public class TestItem
    {
        public string CaseTag { get; set; }
        public string CaseName { get; set; }
        public List<BaseAction> Actions { get; set; } = new List<BaseAction>();
    }
}
