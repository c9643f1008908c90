/*
 * Runs AutoTestSystem end to end against the Device process. Each test builds a TestTable, either
 * from the sample XML or from items made by Item, and hands it to RunTable. RunTable collects
 * every TestResultChanged event and captures the "AutoTest" logger's text in an NLog memory
 * target. The tests then check the per-item results, the type of the final event, the log and the
 * files written under the working directory or Device.Folder. The constructor points the current
 * directory at a fresh temporary folder holding Script and Rom, and Dispose restores the old
 * directory and deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using LanlaRa;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LanlaRa's AutoTestSystem: small test tables run against the device stand-in, started as the main
    /// form starts them (new AutoTestSystem(table, logger), AutoTestStart, TestResultChanged).
    /// </summary>
    public class AutoTestTests : IDisposable
    {
        /// <summary>
        /// Unique per instance, and xUnit makes a new instance for each test, so files written by
        /// one test are never seen by another.
        /// </summary>
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "autotest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor changes the current directory, so Dispose can put it
        /// back.
        /// </summary>
        private readonly string oldDir = Environment.CurrentDirectory;

        public AutoTestTests()
        {
            // Device.Start returns at once when a non-legacy process is already running, so only
            // the first test waits for it to start.
            Device.Start();
            // Script/ and Rom/ are read relative to the working directory.
            Directory.CreateDirectory(Path.Combine(workDir, "Script"));
            Directory.CreateDirectory(Path.Combine(workDir, "Rom"));
            // Set last so that relative paths such as "Script/note.txt" in the assertions resolve
            // into workDir. The setting is process-wide, which works only because the assembly
            // disables test parallelization.
            Environment.CurrentDirectory = workDir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            // Recursive, so everything the run wrote under Script and Rom goes with the folder.
            Directory.Delete(workDir, true);
        }

        [Fact]
        public void SampleTableRunsEveryItemToEndSuccess()
        {
            TestTable table;
            using (var stream = File.OpenRead(Path.Combine(Device.Root, "Main/AutoTest.xml")))
                table = (TestTable)new XmlSerializer(typeof(TestTable)).Deserialize(stream);
            // The copy in Script/ is later compared byte for byte with the DM0.bmp that the device
            // folder is expected to hold after the run.
            File.Copy(Path.Combine(Device.Root, "Main/Script/DM0.bmp"), "Script/DM0.bmp");
            foreach (var operate in table.items.SelectMany(i => i.Actions).SelectMany(a => a.Operates).Where(o => o.Type == OperateType.Tcp))
                operate.RemoteAddress = operate.RemoteAddress.Replace("0.0.0.0:0", Tcp); // the stand-in's port, not the setting's

            var run = RunTable(table);

            // Each item should raise two Update events, result 1 and then 2. For three items this
            // gives (0,1),(0,2),(1,1),(1,2),(2,1),(2,2).
            var expected = Enumerable.Range(0, table.items.Count).SelectMany(i => new[] { (i, 1), (i, 2) });
            // The last event is left out here because it is the end event, whose type is checked
            // on the next line.
            Assert.Equal(expected, run.Events.Take(run.Events.Count - 1).Select(e => (e.Index, e.Result)));
            Assert.Equal(TestResultType.EndSuccess, run.Events.Last().Type);
            Assert.Equal("Hello, worldABC\r\n", File.ReadAllText("Script/note.txt"));
            // 0x42 0x4D are "BM", the signature that opens a BMP file.
            Assert.Equal(new byte[] { 0x42, 0x4D }, File.ReadAllBytes("Script/FAL0.bmp").Take(2));
            Assert.Equal(File.ReadAllBytes("Script/DM0.bmp"), File.ReadAllBytes(Path.Combine(Device.Folder, "DM0.bmp")));
        }

        [Fact]
        public void StopCancelsTheRunAfterTheCurrentItem()
        {
            var table = new TestTable();
            // Each of the four items waits 400 ms, which gives the callback time to act while item
            // 0 is still running.
            for (int i = 0; i < 4; i++)
                table.items.Add(Item(Ops(Op(OperateType.Wait, 400))));
            // The callback runs on the test thread after AutoTestStart has returned. Its 100 ms
            // sleep lands inside the first item's wait.
            var run = RunTable(table, (test, r) =>
            {
                Thread.Sleep(100);
                Assert.False(test.AutoTestStart()); // one run at a time
                test.AutoTestStop();
            });
            // Exactly one item finished, and it passed, so the stop did not cut the current item
            // short and no later item started.
            Assert.Equal(new[] { 2 }, run.Results);
            Assert.Equal(TestResultType.Canceled, run.Events.Last().Type);
        }

        [Fact]
        public void ConditionsCompareWhatTheOperatesLeft()
        {
            // This condition and the next one both belong to the first item, which is expected to
            // pass after SetSwitch 7.
            var switch3On = new ActionCondition { Type = ConditionType.SwitchCheck, SwitchChecked = 7 };
            var switch2Off = new ActionCondition { Type = ConditionType.SwitchCheck, SwitchChecked = 4 };
            var run = RunItems(
                // 11223344 is no frame: the stand-in echoes it
                Item(Ops(Connect(), Receive(0), Send("11223344"), Receive(), Op(OperateType.SetSwitch, 7)),
                    Is(ConditionType.None), Is(ConditionType.TcpStatus), Is(ConditionType.SendResult), Is(ConditionType.ReceiveResult),
                    Is(ConditionType.ComStatus, false), Is(ConditionType.SpecialOperateResult, false), switch3On, switch2Off),
                Item(Ops(), Received(0, "1122")), Item(Ops(), Received(0, "3344")),
                Item(Ops(), Received(1, "3344")), Item(Ops(), Received(1, "1122")),
                Item(Ops(), Received(2, "11223344")), Item(Ops(), Received(2, "112233")),
                Item(Ops(), Received(3, "1122")), Item(Ops(), Received(3, "11223344")),
                Item(Ops(), Received(4, length: 4)), Item(Ops(), Received(4, length: 5)),
                Item(Ops(), Received(5, length: 4)), Item(Ops(), Received(5, length: 3)),
                Item(Ops(), Received(6, length: 4)), Item(Ops(), Received(6, length: 3)),
                Item(Ops(), Received(7, length: 3)), Item(Ops(), Received(7, length: 4)),
                Item(Ops(), Received(8, "1122")), Item(Ops(), Received(9, "1122")), Item(Ops(), Received(10, "1122")),
                Item(Ops(), new ActionCondition { Type = (ConditionType)99 }),
                // the first failing condition ends the check; its text is the item's message
                Item(Ops(), Is(ConditionType.TcpStatus), Is(ConditionType.ComStatus), Is(ConditionType.None)));
            // There are 22 items. The first passes. The eight pairs for modes 0 to 7 each put the
            // matching case first (2) and the non-matching case second (-1). Modes 8 to 10,
            // condition type 99 and the last item all fail.
            Assert.Equal(new[] { 2, 2, -1, 2, -1, 2, -1, 2, -1, 2, -1, 2, -1, 2, -1, 2, -1, -1, -1, -1, -1, -1 }, run.Results);
            // The second-to-last event is the last item's Update (the end event comes after it).
            // Its message carries the ComStatus text, so TcpStatus passed and checking stopped
            // before None.
            Assert.EndsWith("期望：串口打开，实际：串口关闭", run.Events[run.Events.Count - 2].Message);
        }

        [Fact]
        public void TcpOperatesConnectCloseAndReconnect()
        {
            // "0.0.0.0:0" is the DeviceAddress setting, then the endpoint of the last connection
            var setting = ConfigurationManager.AppSettings["DeviceAddress"].Split(':');
            var listener = new TcpListener(IPAddress.Parse(setting[0]), int.Parse(setting[1]));
            // A SocketException means the port is already taken. The test then relies on whatever
            // already listens there.
            try { listener.Start(); } catch (SocketException) { } // a device already listens there
            try
            {
                var run = RunItems(
                    Item(Ops(Connect("0.0.0.0:0")), Is(ConditionType.TcpStatus)),
                    Item(Ops(Connect(), Close()), Is(ConditionType.TcpStatus, false)),
                    Item(Ops(Connect("0.0.0.0:0"), Send("11223344"), Receive()), Is(ConditionType.TcpStatus), Received(2, "11223344")),
                    Item(Ops(Receive(300)), Is(ConditionType.ReceiveResult, false)), // nothing came
                    Item(Ops(Send("1G")), Is(ConditionType.SendResult, false)),
                    Item(Ops(Close(), Send("11"), Receive()), Is(ConditionType.SendResult, false), Is(ConditionType.ReceiveResult, false)),
                    // a failed reconnect leaves the link closed, also when it was open
                    Item(Ops(Connect(), Connect("127.0.0.1")), Is(ConditionType.TcpStatus, false)),
                    Item(Ops(Op(OperateType.Wait, 0), Op(OperateType.Wait, 20000), Op(OperateType.None), Op((OperateType)99))));
                // Every condition states the outcome it expects, including failures, so 2 for all
                // eight items means each outcome matched.
                Assert.Equal(Enumerable.Repeat(2, 8), run.Results);
                // The 20000 ms wait is logged as out of range. Its item still passes because it
                // has no conditions.
                Assert.Contains("等待时间值20000范围不正确", run.Log);
                Assert.Contains("未知操作", run.Log);
            }
            finally
            {
                // In finally, so the port is freed even when an assertion throws.
                listener.Stop();
            }
        }

        [Fact]
        public void ComOperatesOverTheSerialPort()
        {
            // Device.Pty is the serial name the Device process printed at start-up. The conditions
            // show that types 0 and 1 leave the port open and types 2 and 3 leave it closed.
            var run = RunItems(
                Item(Ops(Com(0, Device.Pty), Receive(0), Send("11223344"), Receive(2000)),
                    Is(ConditionType.ComStatus), Is(ConditionType.TcpStatus, false), Received(2, "11223344")),
                Item(Ops(Com(2, "COM0")), Is(ConditionType.ComStatus, false)),
                // COM0 is the last port used
                Item(Ops(Com(1, "COM0"), Send("5566", 2), Receive(2000, 2)), Is(ConditionType.ComStatus), Received(2, "5566")),
                Item(Ops(Special(14)), Is(ConditionType.SpecialOperateResult, false)), // TCP only
                Item(Ops(Send("77", 1)), Is(ConditionType.SendResult, false)),
                Item(Ops(Com(2, "COM0"), Com(3, "COM0"), Receive(300)), Is(ConditionType.ComStatus, false), Is(ConditionType.ReceiveResult, false)));
            Assert.Equal(Enumerable.Repeat(2, 6), run.Results);
        }

        [Fact]
        public void SpecialOperatesSendToTheDevice()
        {
            File.WriteAllBytes("Script/up.bmp", new byte[] { 1, 2, 3 });
            // The file is 3000 bytes counting 0 to 255 over and over, because (byte)i wraps (256
            // becomes 0).
            File.WriteAllBytes("Rom/fw.bin", Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
            var dropping = new TcpListener(IPAddress.Loopback, 0); // a device that drops the link at once
            dropping.Start();
            // Accepts a single connection and closes it at once. The last item connects to this
            // listener to make its second upload fail.
            dropping.BeginAcceptSocket(r => dropping.EndAcceptSocket(r).Close(), null);
            var run = RunItems(
                Item(Ops(Connect(), Special(14)), Is(ConditionType.SpecialOperateResult)),
                Item(Ops(Special(1, "AUTO01 414243")), Is(ConditionType.SpecialOperateResult)),
                Item(Ops(Special(1, "AUTO01  414243")), Is(ConditionType.SpecialOperateResult, false)),
                Item(Ops(Special(2, "up.bmp")), Is(ConditionType.SpecialOperateResult)),
                Item(Ops(Special(3, "fw.bin")), Is(ConditionType.SpecialOperateResult)),
                Item(Ops(Special(99)), Is(ConditionType.SpecialOperateResult, false)),
                Item(Ops(Connect("127.0.0.1:" + ((IPEndPoint)dropping.LocalEndpoint).Port), Op(OperateType.Wait, 100), Special(2, "up.bmp"),
                    Special(2, "up.bmp")), Is(ConditionType.SpecialOperateResult, false)));
            // Stopped only after the run, since the last item needs the listener.
            dropping.Stop();
            Assert.Equal(Enumerable.Repeat(2, 7), run.Results);
            Assert.Equal("ABC", File.ReadAllText(Path.Combine(Device.Folder, "AUTO01")));
            // The upload of up.bmp is expected to arrive in the device folder under the name
            // DM0.bmp.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Device.Folder, "DM0.bmp")));
            Assert.Equal(File.ReadAllBytes("Rom/fw.bin"), File.ReadAllBytes(Path.Combine(Device.Folder, "fw.bin")));
        }

        [Fact]
        public void SpecialOperatesReadFromTheDeviceAndSave()
        {
            var run = RunItems(
                Item(Ops(Connect(), Special(14), Special(1, "NOTE02 6869"), Special(11, "NOTE02"), Special(21, "a.txt"),
                    Special(22, "a.txt")), Is(ConditionType.SpecialOperateResult)),
                Item(Ops(Send("4A4B"), Receive(), Special(31), Special(22, "a.txt")), Is(ConditionType.SpecialOperateResult)),
                Item(Ops(Receive(300), Special(31)), Is(ConditionType.SpecialOperateResult, false)), // the last receive failed
                Item(Ops(Special(12, "LIM"), Special(12, "SUC"), Special(13, "FAL"), Special(23, "one{#}.bmp"), Special(24, "all{#}.bmp")),
                    Is(ConditionType.SpecialOperateResult)),
                Item(Ops(Special(24, "all{#}.bmp")), Is(ConditionType.SpecialOperateResult, false)), // nothing buffered
                Item(Ops(Special(12, "RAW")), Is(ConditionType.SpecialOperateResult, false)),
                Item(Ops(Special(201, "printf x > {D}/Script/s.txt")), Is(ConditionType.SpecialOperateResult)),
                Item(Ops(Special(201, "exit 3")), Is(ConditionType.SpecialOperateResult, false)));
            Assert.Equal(Enumerable.Repeat(2, 8), run.Results);
            Assert.Equal("hihiJK", File.ReadAllText("Script/a.txt"));
            Assert.True(File.Exists("Script/one0.bmp"));
            // A range rather than an exact count, since the device may supply one or two FAL
            // pictures.
            Assert.InRange(Directory.GetFiles("Script", "all*.bmp").Length, 2, 3); // SUC and one or two FAL pictures
            // The {D} in the shell parameter must become the working directory, because s.txt is
            // expected in workDir's Script.
            Assert.Equal("x", File.ReadAllText("Script/s.txt"));
        }

        [Fact]
        public void CameraPicturesAreBufferedTextLoggedAndEndOrErrorStopsIt()
        {
            var run = RunItems(
                Item(Ops(Connect(), Special(14), Special(101), Op(OperateType.Wait, 1000), Special(102), Special(24, "cam{#}.bmp")),
                    Is(ConditionType.SpecialOperateResult)),
                // the trigger-off string (EDTUTR "TOFF") makes the device end its stream with END;
                // LIM then works, as the camera was stopped
                Item(Ops(Special(101), Op(OperateType.Wait, 500), Send("544F4646"), Op(OperateType.Wait, 800), Special(12, "LIM")),
                    Is(ConditionType.SpecialOperateResult)),
                // the echo of bytes that are no frame breaks the stream: an error, the camera is stopped
                Item(Ops(Special(101), Op(OperateType.Wait, 500), Send("11223344"), Op(OperateType.Wait, 800), Special(12, "LIM")),
                    Is(ConditionType.SpecialOperateResult)));
            // Each item's conditions hold, including the two where the stream ended by END or by
            // an error.
            Assert.Equal(new[] { 2, 2, 2 }, run.Results);
            Assert.True(File.Exists("Script/cam1.bmp"));
            Assert.Contains("Info :解码信息，FV300A2612001#", run.Log);
            Assert.Contains("Error SartTag Error", run.Log);
            // Counts whole log lines ending in that text. Exactly two are expected, one for each
            // way the stream stopped.
            Assert.Equal(2, run.Log.Split('\n').Count(l => l.EndsWith("连续拍摄关闭"))); // on END and on the error
        }

        /// <summary>
        /// Device.Port is set by Device.Start, so the address is read fresh on each use.
        /// </summary>
        private static string Tcp => "127.0.0.1:" + Device.Port;
        /// <summary>
        /// A null address means the Device process's own port.
        /// </summary>
        private static ActionOperate Connect(string address = null) => new ActionOperate { Type = OperateType.Tcp, RemoteAddress = address ?? Tcp };
        /// <summary>
        /// No RemoteAddress is given, as TcpOperateType 1 closes the link instead of connecting.
        /// </summary>
        private static ActionOperate Close() => new ActionOperate { Type = OperateType.Tcp, TcpOperateType = 1 };
        private static ActionOperate Send(string hex, int client = 0) => new ActionOperate { Type = OperateType.Send, SendHexStr = hex, ClientNumber = client };
        private static ActionOperate Receive(int timeOut = 1000, int client = 0) => new ActionOperate { Type = OperateType.Receive, TimeOut = timeOut, ClientNumber = client };
        private static ActionOperate Com(int type, string port) => new ActionOperate { Type = OperateType.Com, ComOperateType = type, ComPortName = port };
        private static ActionOperate Special(int code, string parameter = "") => new ActionOperate { Type = OperateType.SpecialOperate, SpecialOperateType = code, SpecialOperateParameter = parameter };
        /// <summary>
        /// The one value fills both SwitchSet and TimeOut, so the same helper serves SetSwitch and
        /// Wait.
        /// </summary>
        private static ActionOperate Op(OperateType type, int value = 0) => new ActionOperate { Type = type, SwitchSet = value, TimeOut = value };

        /// <summary>
        /// Every expectation flag gets the same value, so one helper states "expect true" or
        /// "expect false" for whichever Type is chosen. SwitchChecked becomes 1 or 0 to match.
        /// </summary>
        private static ActionCondition Is(ConditionType type, bool value = true) => new ActionCondition
        {
            Type = type, IsComOpen = value, IsSuccessReceive = value, IsSuccessSend = value,
            IsSpecialOperateSuccess = value, IsTcpConnect = value, SwitchChecked = value ? 1 : 0
        };
        /// <summary>
        /// mode selects the comparison. The cases in ConditionsCompareWhatTheOperatesLeft use hex
        /// for modes 0 to 3 and length for modes 4 to 7.
        /// </summary>
        private static ActionCondition Received(int mode, string hex = "", int length = 0) =>
            new ActionCondition { Type = ConditionType.ReceiveContent, StringComparisonMode = mode, ReceiveHexStr = hex, CompareLength = length };

        /// <summary>
        /// An item that runs its operates, then passes (2) when every condition holds, else fails
        /// (-1).
        /// </summary>
        private static TestItem Item(ActionOperate[] operates, params ActionCondition[] conditions)
        {
            // Enum names joined with commas, for example "TcpStatus,ComStatus,None", which makes a
            // failing item easy to spot in events.
            var item = new TestItem { CaseName = string.Join(",", conditions.Select(c => c.Type)) };
            item.Actions.Add(new BaseAction("run") { Operates = operates.ToList() });
            item.Actions.Add(new BaseAction("check") { Conditions = conditions.ToList(), Operates = { Op(OperateType.SetResultOK) } });
            item.Actions.Add(new BaseAction("fail") { Operates = { Op(OperateType.SetResultNO) } });
            return item;
        }

        /// <summary>
        /// Lets a call to Item write its operates as a list while the conditions stay params.
        /// </summary>
        private static ActionOperate[] Ops(params ActionOperate[] operates) => operates;

        private class Run
        {
            /// <summary>
            /// Filled by the TestResultChanged handler on the run's own thread, which is why
            /// RunTable adds to it under a lock.
            /// </summary>
            public List<TestResultChangedEventArgs> Events = new List<TestResultChangedEventArgs>();
            public string Log;
            /// <summary>Each item's final result (2 pass, -1 fail).</summary>
            public int[] Results => Events.Where(e => e.Type == TestResultType.Update && e.Result != 1).Select(e => e.Result).ToArray();
        }

        private static Run RunTable(TestTable table, Action<AutoTestSystem, Run> whileRunning = null, int seconds = 60)
        {
            var memory = new MemoryTarget { Layout = "${level} ${message}" };
            var config = new LoggingConfiguration();
            // The rule matches only the logger named "AutoTest", which is the one passed to
            // AutoTestSystem below.
            config.AddRuleForAllLevels(memory, "AutoTest");
            // Replaces the global configuration on every call, so each run's memory target starts
            // empty.
            LogManager.Configuration = config;
            var run = new Run();
            // Set by the first event that is not an Update, such as EndSuccess or Canceled.
            var ended = new ManualResetEventSlim();
            var test = new AutoTestSystem(table, LogManager.GetLogger("AutoTest"));
            test.TestResultChanged += (s, e) =>
            {
                lock (run.Events) run.Events.Add(e);
                // Any end event releases the wait, whether the run succeeded or was cancelled.
                if (e.Type != TestResultType.Update) ended.Set();
            };
            // A false return would mean the run was refused, and no event would ever come.
            Assert.True(test.AutoTestStart());
            whileRunning?.Invoke(test, run);
            // Gives up after the limit, 60 s by default, so a hung run fails the test instead of
            // blocking it.
            Assert.True(ended.Wait(seconds * 1000), "the run did not end");
            // Read only after the end event, so the text covers the whole run.
            run.Log = string.Join("\n", memory.Logs);
            return run;
        }

        private static Run RunItems(params TestItem[] items)
        {
            // The name is arbitrary and the tests never check it.
            var table = new TestTable { TestName = "t" };
            table.items.AddRange(items);
            return RunTable(table);
        }
    }
}
