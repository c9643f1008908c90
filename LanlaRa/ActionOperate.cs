using System;

namespace LanlaRa
{
    /// <summary>
    /// 动作操作: one step an action performs once its conditions pass. Type selects which of
    /// the members below are used.
    /// </summary>
    [Serializable]
    public class ActionOperate
    {
        public OperateType Type { get; set; }
        /// <summary>Switch index × 2, plus 1 for on.</summary>
        public int SwitchSet { get; set; }
        /// <summary>Wait in ms; for Receive, &lt;0 the default timeout and 0 a flush.</summary>
        public int TimeOut { get; set; }
        public int SpecialOperateType { get; set; }
        public string SpecialOperateParameter { get; set; } = string.Empty;
        /// <summary>0 connects, anything else closes.</summary>
        public int TcpOperateType { get; set; }
        /// <summary>"host:port"; "0.0.0.0:0" is the default endpoint.</summary>
        public string RemoteAddress { get; set; } = "0.0.0.0:0";
        /// <summary>0 and 1 open, 2 closes.</summary>
        public int ComOperateType { get; set; }
        /// <summary>"COM0" is the last port used.</summary>
        public string ComPortName { get; set; } = "COM0";
        public string SendHexStr { get; set; } = string.Empty;
        /// <summary>Channel: 0 TCP else serial, 1 TCP, 2 serial.</summary>
        public int ClientNumber { get; set; }
    }

    public enum OperateType
    {
        None,
        Send,
        Receive,
        Com,
        Tcp,
        SetSwitch,
        Wait,
        SpecialOperate,
        SetResultOK,
        SetResultNO
    }
}
