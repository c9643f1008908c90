using System;

namespace LanlaRa
{
    /// <summary>
    /// 动作条件: checked before an action's operates run. Type selects which of the members
    /// below is compared with the test's current state.
    /// </summary>
    [Serializable]
    public class ActionCondition
    {
        public ConditionType Type { get; set; }
        public bool IsComOpen { get; set; }
        public bool IsSuccessReceive { get; set; }
        public bool IsSuccessSend { get; set; }
        public bool IsSpecialOperateSuccess { get; set; }
        public bool IsTcpConnect { get; set; }
        /// <summary>
        /// ReceiveContent mode: 0 starts with, 1 ends with, 2 equals, 3 differs from ReceiveHexStr;
        /// 4 length ≥, 5 length ≤, 6 length =, 7 length ≠ CompareLength.
        /// </summary>
        public int StringComparisonMode { get; set; }
        public string ReceiveHexStr { get; set; } = string.Empty;
        public int CompareLength { get; set; }
        /// <summary>Switch index × 2, plus 1 for on.</summary>
        public int SwitchChecked { get; set; }
    }

    public enum ConditionType
    {
        None,
        ComStatus,
        ReceiveContent,
        ReceiveResult,
        SendResult,
        SpecialOperateResult,
        SwitchCheck,
        TcpStatus
    }
}
