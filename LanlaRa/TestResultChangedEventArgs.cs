using System;

namespace LanlaRa
{
    public enum TestResultType
    {
        /// <summary>An item started (Result 1) or ended (2 pass, -1 fail).</summary>
        Update,
        EndSuccess,
        Canceled
    }

    /// <summary>
    /// 测试结果变化: what AutoTestSystem.TestResultChanged reports.
    /// </summary>
    public class TestResultChangedEventArgs : EventArgs
    {
        public TestResultChangedEventArgs(TestResultType type, int index, int result, string message)
        {
            Type = type;
            Index = index;
            Result = result;
            Message = message;
        }
        public TestResultType Type { get; }
        /// <summary>The item's index in the table.</summary>
        public int Index { get; }
        /// <summary>1 running, 2 pass, -1 fail.</summary>
        public int Result { get; }
        public string Message { get; }
    }
}
