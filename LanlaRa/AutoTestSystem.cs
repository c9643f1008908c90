/*
 * Runs a table of test items on a background thread against a device reached over TCP, through the
 * SDK's InfoSystem, or over a serial port. Each item holds actions. An action first checks its
 * conditions against state left by earlier operates: last send, read and special-operate outcomes,
 * the last received hex, switch flags and link flags. Only when all its conditions pass are its
 * operates run. Special operates fill imageQueue or lastReadFileStr, which later save operates
 * write out. Results go out through TestResultChanged, and imageQueue is shared under a lock with
 * the SDK response callback.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dorrovan.SDK;
using NLog;
using System.Collections.Generic;

namespace LanlaRa
{
    public class AutoTestSystem
    {
        /// <summary>
        /// Outcome of the most recent send. Only ExectuteSendOperate writes it, and SendResult
        /// conditions compare against it.
        /// </summary>
        private bool isLastSendSuccess = false;
        /// <summary>
        /// Outcome of the most recent read, written by ReadData and ExcuteReadOperate. It is
        /// checked by ReceiveResult conditions and by ExcuteChangeStr2File.
        /// </summary>
        private bool isLastReadSuccess = false;
        /// <summary>
        /// Written in ExectuteOperate after every special operate (codes 1 to 201), and compared by
        /// SpecialOperateResult conditions.
        /// </summary>
        private bool isLastSpecialOperateSuccess = false;
        /// <summary>
        /// Replaced by SetTcpConnect on each successful TCP connect operate, so SDK calls go
        /// through the socket just connected.
        /// </summary>
        private InfoSystem _infoSystem = null;
        /// <summary>
        /// Also used in ExcuteDownImage as the pause between the raw socket write and the SDK image
        /// download.
        /// </summary>
        const int serialPortWaitTime = 50; //串口等待数据处理时间ms

    #region auto
        /// <summary>
        /// On the default channel (ClientNumber 0), TCP is chosen over serial when both flags are
        /// true. Every TCP-only special operate refuses when this is false.
        /// </summary>
        public bool _isTcpConnect { get; set; }
        /// <summary>
        /// Set by PortOpen and checked by ComStatus conditions and by the default-channel branch of
        /// send and read.
        /// </summary>
        public bool _isComOpen { get; set; }
        public delegate void TestResultChangedHandler(object sender, TestResultChangedEventArgs e);
        /// <summary>
        /// Raised only from AutoTestThread, so handlers run on the test thread and not on the
        /// caller's thread.
        /// </summary>
        public event TestResultChangedHandler TestResultChanged;
        /// <summary>
        /// Static, so each constructor call replaces the logger used by every instance.
        /// </summary>
        private static Logger _logger;
        /// <summary>
        /// Read only by AutoTestThread. The constructor fills it from CommonHelper.CreateDeepCopy
        /// of the caller's table.
        /// </summary>
        private TestTable _testTable;
        /// <summary>
        /// Kept so AutoTestStart can refuse a second run while the previous thread is still alive.
        /// </summary>
        private Thread _autoTestThread;
        public SerialPort SerialPort1 { get; set; } // 串口对象
        /// <summary>
        /// Replaced with a new socket by each connect operate in TcpConnect, so references taken
        /// earlier may point at a closed socket.
        /// </summary>
        public Socket TcpClient1 { get; set; }      // TCPClient对象
        /// <summary>
        /// Used by read operates whose TimeOut is negative. The constructor sets it to 1000 ms.
        /// </summary>
        public int DefaultTimeOut { get; set; }
        /// <summary>
        /// True from AutoTestStart until the table completes or AutoTestStop clears it.
        /// </summary>
        public bool IsTesting { get; private set; }
        /// <summary>
        /// Port used when an operate names "COM0". PortOpen refreshes it from SerialPort1 before
        /// each operation, so "COM0" means the last port opened.
        /// </summary>
        private string defaultPortName = "COM1";
        // The DeviceAddress setting (host:port) is the endpoint that "0.0.0.0:0" connects to; a
        // serial port name there leaves none.
        private EndPoint defaultEndpoint = deviceAddress.Length == 2 ? new IPEndPoint(IPAddress.Parse(deviceAddress[0]), int.Parse(deviceAddress[1])) : null;
        /// <summary>
        /// Static, so it is filled before the instance initializer of defaultEndpoint reads it. A
        /// missing setting splits to a single part, which leaves defaultEndpoint null.
        /// </summary>
        private static readonly string[] deviceAddress = (ConfigurationManager.AppSettings["DeviceAddress"] ?? "").Split(':');
        /// <summary>
        /// Hex text of the last read, with spaces removed, two characters per byte. ReadData clears
        /// it first, so a failed read leaves it empty. ReceiveContent conditions compare against it
        /// and halve its length to count bytes.
        /// </summary>
        private string lastReadHexStr = string.Empty;
        /// <summary>
        /// Text that save-file operates 21 and 22 write. It is set by file read (11) or hex
        /// conversion (31) and emptied by a failed file read.
        /// </summary>
        private string lastReadFileStr = string.Empty;
        /// <summary>
        /// 开关状态,0~8对应SWITCH0~8
        /// </summary>
        private bool[] switchs = new bool[9];
        /// <summary>
        /// The capacity of 24 is only a hint. AddImage2Buffer holds at most 20 entries by dropping
        /// the oldest. Filled by the SDK callback and the get-image operates, drained by save
        /// operates.
        /// </summary>
        Queue<MemoryStream> imageQueue=new Queue<MemoryStream>(24);
        /// <summary>
        /// Applies the same InfoSystem setup as SetTcpConnect, but leaves _isTcpConnect false, so
        /// TCP-only operates refuse until a Tcp connect operate succeeds.
        /// </summary>
        public AutoTestSystem(TestTable testTable,Logger logger)
        {
            
            //复制数据
           _testTable = CommonHelper.CreateDeepCopy<TestTable>(testTable);
            //串口参数
            DefaultTimeOut = 1000;
            //连接通道
            _isTcpConnect = false;//未打开Tcp通讯状态
            _isComOpen = false;//未打开Com通讯状态
            // The socket must exist before InfoSystem is built, because InfoSystem takes it in its
            // constructor.
            TcpClient1 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _infoSystem = new InfoSystem(TcpClient1);
            _infoSystem.DeviceAddress = 2;
            _infoSystem.DefaultTimeOut = 500;//设置默认超时间隔时间
           // Subscribed here so responses raised before any connect operate still reach imageQueue
           // and the log.
           _infoSystem.ResponseArrived +=new InfoSystem.ResponseArrivedHandler(_infoSystem_ResponseArrived);
            _infoSystem.State = ConnectionState.Connected;
            //日志对象
            _logger = logger;
        }

       /// <summary>
       /// Raised by InfoSystem, possibly on a thread other than the test thread, while imageQueue
       /// is also used by the test thread; both lock it. Image and decode failures are logged and swallowed so
       /// that one bad response does not end the handler. RAW has no such guard.
       /// </summary>
       private void _infoSystem_ResponseArrived(object sender, ResponseArrivedEventArgs e)
        {
            // Each type is tested by its own if, and a response has one Type, so at most one
            // branch runs.
            if (e.Type == ResponseType.Image)
            {
                try
               {
                    AddImage2Buffer(e.StreamData);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message);
                }
            }
            if (e.Type == ResponseType.BarCodeImage)
            {
                try
                {
                    AddImage2Buffer(e.StreamData);
                    // Skips the first 12 bytes of Message. A message shorter than 12 bytes makes
                    // GetString throw, and the catch logs it.
                    _logger.Info(":解码信息，" + Encoding.ASCII.GetString(e.Message, 12, e.Message.Length - 12));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message);
                }
            }
            if (e.Type == ResponseType.RAW)
            {
                AddImage2Buffer(e.StreamData);
            }
            if (e.Type == ResponseType.Message)
            {
                _logger.Info(":解码信息，" + Encoding.ASCII.GetString(e.Message));
            }
            if (e.Type == ResponseType.END)
            {
                // END stops continuous capture, as operate 102 does.
                _infoSystem.CameraStop();
                _logger.Info("连续拍摄关闭");
            }
            if (e.Type == ResponseType.ErrorMessage)
            {
                // An error response is logged and also stops continuous capture.
                _logger.Error(Encoding.ASCII.GetString(e.Message));
                _logger.Info("连续拍摄关闭");
                _infoSystem.CameraStop();
            }
        }

        /// <summary>
        /// Call it only after TcpClient1 holds the newly connected socket, because the new
        /// InfoSystem is bound to whatever socket is current. TcpConnect calls it right after
        /// Connect.
        /// </summary>
        public void SetTcpConnect()
        {
            _infoSystem = new InfoSystem(TcpClient1);
            _infoSystem.DeviceAddress = 2;//设置设备地址
            _infoSystem.DefaultTimeOut = 500;//设置默认超时间隔时间
            _infoSystem.ResponseArrived += new InfoSystem.ResponseArrivedHandler(_infoSystem_ResponseArrived);
            _infoSystem.State = ConnectionState.Connected;
            _isTcpConnect = true;
        }

        public bool AutoTestStart()
        {
            // A live thread from an earlier run blocks a new one. A finished or stopped thread
            // does not.
            if (_autoTestThread != null && _autoTestThread.IsAlive)
            {
                return false;
            }
            _autoTestThread = new Thread(AutoTestThread) { IsBackground = true, Name = "AutoTestThread" };
            // Set before Start so the new thread's while loop does not see false and exit at once.
            IsTesting = true;
            _autoTestThread.Start();
            return true;
        }

        /// <summary>
        /// Only clears the flag. The thread finishes the current item, including waits and reads,
        /// then raises Canceled instead of EndSuccess.
        /// </summary>
        public void AutoTestStop()
        {
            IsTesting = false;
        }

        private void AutoTestThread()
        {
            // Result codes: 1 is running or unset, 2 is pass, -1 is fail. Each item reports twice:
            // once with 1 and an empty message before its actions, once with the final result.
            int testIndex = 0;
            _logger.Info(string.Format("测试表{0}测试开始，改表共{1}测试项", _testTable.TestName, _testTable.items.Count));
            while (IsTesting)
            {
                // Normal completion returns here with EndSuccess. Leaving the loop instead means
                // AutoTestStop cleared IsTesting.
                if (testIndex >= _testTable.items.Count)
                {
                    _logger.Info("所有测试项测试完成");
                    RaiseTestResultChangedEvent(TestResultType.EndSuccess);
                    IsTesting = false;
                    return;
                }

                TestItem eachTestItem = _testTable.items[testIndex];

                _logger.Info(string.Format("第{0}项测试开始，标签:{1}，名称：{2}", testIndex, eachTestItem.CaseTag, eachTestItem.CaseName));

                int eachTestResult = 1;
                string eachTestMessage = string.Empty;
                RaiseTestResultChangedEvent(TestResultType.Update, testIndex, eachTestResult, eachTestMessage);

                for (int actionIndex = 0; actionIndex < eachTestItem.Actions.Count; actionIndex++)
                {
                    bool isThisActionPass = true;// 本动作是否成功
                    // The message is reset only for actions with conditions, so an action without
                    // conditions keeps the text left by the previous action.
                    if(eachTestItem.Actions[actionIndex].Conditions.Count>0)
                    {
                        eachTestMessage = string.Empty;//非空条件才清掉结果框中的文字
                    }
                    foreach(ActionCondition condition in eachTestItem.Actions[actionIndex].Conditions)
                    {
                        var conditionResult = IsConditonPass(condition);
                        _logger.Info("条件"+(conditionResult.Success?"通过:":"不通过:")+conditionResult.Message);
                        if (conditionResult.Success)
                        {
                            eachTestMessage += conditionResult.Message;
                        }
                        else 
                        {
                            // A failed condition replaces the gathered text with its own and skips
                            // this action's operates. The item then goes on to its next action.
                            eachTestMessage =conditionResult.Message;
                            isThisActionPass = false;
                            break;
                        }
                    }

                    if (isThisActionPass)
                    {
                        foreach (ActionOperate eachOperate in eachTestItem.Actions[actionIndex].Operates)
                        {
                            // SetResultOK and SetResultNO stop the remaining operates of the
                            // action. Because the result is then no longer 1, the item ends.
                            if (eachOperate.Type == OperateType.SetResultOK)
                            {
                                eachTestResult = 2;
                                break;
                            }
                            else if (eachOperate.Type == OperateType.SetResultNO) // 直接设置为NG时执行
                            {
                                _logger.Error("测试不通过：" + eachTestMessage);
                                // 打印错误的时刻
                                eachTestMessage = DateTime.Now.ToString("[HH:mm:ss]") + eachTestMessage;

                                eachTestResult = -1;
                                break;
                            }
                            else // 执行具体操作
                            {
                                // A failing operate is only logged and never changes the item
                                // result. Later conditions see it through the last send, read or
                                // special-operate flags.
                                var operateResult = ExectuteOperate(eachOperate);
                                if (!operateResult.Success)
                                {
                                    _logger.Error("操作执行失败：" + operateResult.Message);
                                }
                                else
                                {
                                    _logger.Info("操作执行成功：" + operateResult.Message);
                                }
                            }
                        }
                    }
                    // The first action that sets a result ends the item. Actions that set none let
                    // the loop go on to the next.
                    if (eachTestResult != 1)
                    {
                        break;
                    }
                }

                // 未设置结果时，视为通过
                if (eachTestResult == 1)
                {
                    eachTestResult = 2;
                }
                // Sent after the default of 2 is applied, so an item whose actions never set a
                // result reports pass.
                RaiseTestResultChangedEvent(TestResultType.Update, testIndex, eachTestResult, eachTestMessage);
                testIndex++;
            }
            // Reached only when IsTesting was cleared from outside between items.
            _logger.Info("自动测试被取消");
            RaiseTestResultChangedEvent(TestResultType.Canceled);
        }
        /// <summary>
        /// 判断测试条件
        /// </summary>
        /// <param name="condition">动作条件</param>
        /// <returns>测试条件是否成功</returns>
        private Result IsConditonPass(ActionCondition condition)
        {
            string message = string.Empty;
            // Each case returns at once, and its message holds both the expected and the actual
            // value for the log and the result text.
            switch (condition.Type)
            {
                case ConditionType.None:
                    message = "空条件";
                    return new Result(true, message);
                case ConditionType.ComStatus:
                    message = "期望：串口" + (condition.IsComOpen ? "打开" : "关闭") + "，实际：串口" + (_isComOpen ? "打开" : "关闭");
                    return new Result(condition.IsComOpen == _isComOpen, message);
                case ConditionType.ReceiveContent:
                    // Modes 0 to 3 compare text: starts with, ends with, equals, not equal.
                    // ReceiveHexStr must be written without spaces, because lastReadHexStr has
                    // them removed. Modes 4 to 7 compare byte counts. Modes 8 and 9 always fail.
                    switch (condition.StringComparisonMode)
                    {
                        case 0:
                            message = "期望：接收的数据按" + condition.ReceiveHexStr + "开头，实际：接收的数据为" + lastReadHexStr;
                            return new Result(lastReadHexStr.StartsWith(condition.ReceiveHexStr), message);
                        case 1:
                            message = "期望：接收的数据按" + condition.ReceiveHexStr + "结尾，实际：接收的数据为" + lastReadHexStr;
                            return new Result(lastReadHexStr.EndsWith(condition.ReceiveHexStr), message);
                        case 2:
                            message = "期望：接收的数据等同与" + condition.ReceiveHexStr + "，实际：接收的数据为" + lastReadHexStr;
                            return new Result(lastReadHexStr.Equals(condition.ReceiveHexStr), message);
                        case 4:
                            // The byte count is half the hex length. For example, "0A0B0C" counts
                            // 3 bytes, so CompareLength 3 passes modes 4, 5 and 6 and fails mode
                            // 7.
                            message = string.Format("期望：接收的数据大于等于{0}", condition.CompareLength) + string.Format("，实际：接收的数据长度为{0}", lastReadHexStr.Length / 2);
                            return new Result(lastReadHexStr.Length / 2 >= condition.CompareLength, message);
                        case 5:
                            message = string.Format("期望：接收的数据小于等于{0}", condition.CompareLength) + string.Format("，实际：接收的数据长度为{0}", lastReadHexStr.Length / 2);
                            return new Result(lastReadHexStr.Length / 2 <= condition.CompareLength, message);
                        case 6:
                            message = string.Format("期望：接收的数据等于{0}", condition.CompareLength) + string.Format("，实际：接收的数据长度为{0}", lastReadHexStr.Length / 2);
                            return new Result(lastReadHexStr.Length / 2 == condition.CompareLength, message);
                        case 3:
                            message = "期望：接收数据和" + condition.ReceiveHexStr + "不相同，实际接收" + lastReadHexStr;
                            return new Result(!lastReadHexStr.Equals(condition.ReceiveHexStr), message);
                        case 7:
                            message = string.Format("期望：接收数据长度不等于{0}", condition.CompareLength) + string.Format("，实际：接收的数据长度为{0}", lastReadHexStr.Length / 2);
                            return new Result(!(lastReadHexStr.Length / 2 == condition.CompareLength), message);
                        case 8:
                            message = "暂不支持的字符串比较条件";
                            return new Result(false, message);
                        case 9:
                            message = "暂不支持的字符串比较条件";
                            return new Result(false, message);
                        default:
                            message = "未知的字符串比较条件";
                            return new Result(false, message);
                    }
                case ConditionType.ReceiveResult:
                    message = "期望：上次接收数据" + (condition.IsSuccessReceive ? "成功" : "失败") + "，实际：上次接收数据" + (isLastReadSuccess ? "成功" : "失败");
                    return new Result(isLastReadSuccess == condition.IsSuccessReceive, message);
                case ConditionType.SendResult:
                    message = "期望：上次发送数据" + (condition.IsSuccessSend ? "成功" : "失败") + "，实际：上次发送数据" + (isLastSendSuccess ? "成功" : "失败");
                    return new Result(isLastSendSuccess == condition.IsSuccessSend, message);
                case ConditionType.SpecialOperateResult:
                    message = "期望：上次特殊操作" + (condition.IsSpecialOperateSuccess ? "成功" : "失败") + "，实际：上次特殊操作" + (isLastSpecialOperateSuccess ? "成功" : "失败");
                    return new Result(isLastSpecialOperateSuccess == condition.IsSpecialOperateSuccess, message);
                case ConditionType.SwitchCheck:
                    // Uses the same code as SetSwitch. For example, SwitchChecked 5 expects switch
                    // 2 on, and 4 expects it off. Codes above 17 fall outside switchs.
                    message = string.Format("期望：开关{0}状态为{1}", condition.SwitchChecked / 2, condition.SwitchChecked % 2 == 0 ? "关" : "开") +
                                string.Format("，实际：开关{0}状态为{1}", condition.SwitchChecked / 2, switchs[condition.SwitchChecked / 2] ? "开" : "关");
                    return new Result(switchs[condition.SwitchChecked / 2] == (condition.SwitchChecked % 2 == 1), message);
                case ConditionType.TcpStatus:
                    message = "期望：TCP" + (condition.IsTcpConnect ? "已连接" : "未连接") + "，实际：TCP" + (_isTcpConnect ? "已连接" : "未连接");
                    return new Result(_isTcpConnect == condition.IsTcpConnect, message);
                default:
                    message = "未知的条件";
                    return new Result(false, message);
            }
        }

        private Result ExectuteOperate(ActionOperate operate)
        {
            // Only SetSwitch, Wait, None and unknown types reach the shared return at the end. The
            // other cases return their own Result.
            string message = "空操作";
            bool success = true;
            switch (operate.Type)
            {
                case OperateType.Send:
                    return ExectuteSendOperate(operate);
                case OperateType.Receive:
                    return ExcuteReadOperate(operate);
                case OperateType.Com:
                    return PortOpen(operate);
                case OperateType.Tcp:
                    return TcpConnect(operate);
                case OperateType.SetSwitch:
                    switchs[operate.SwitchSet / 2] = operate.SwitchSet % 2 == 1;
                    message = string.Format("设置开关{0}状态为{1}", operate.SwitchSet / 2, operate.SwitchSet % 2 == 0 ? "关" : "开");
                    break;
                case OperateType.Wait:
                    // Accepts 1 to 19999 ms. Zero, negative values and anything from 20000 up fail
                    // without sleeping.
                    if (operate.TimeOut > 0 && operate.TimeOut < 20000)
                    {
                        Thread.Sleep(operate.TimeOut);
                        message = string.Format("等待{0}ms", operate.TimeOut);
                    }
                    else
                    {
                        success = false;
                        message = string.Format("等待时间值{0}范围不正确", operate.TimeOut);

                    }
                    break;
                case OperateType.SpecialOperate:
                    var result = SpecialOperateExcute(operate);
                    // Recorded here, not in the special operate itself, so every special code
                    // updates the SpecialOperateResult flag.
                    isLastSpecialOperateSuccess = result.Success;
                    return result;
                case OperateType.None:
                    break;
                default:
                    success = false;
                    message = "未知操作";
                    break;

            }
            return new Result(success, message);
        }
        /// <summary>
        /// 执行特殊操作
        /// </summary>
        /// <param name="operate">操作对象</param>
        /// <returns>是否成功</returns>
        private Result SpecialOperateExcute(ActionOperate operate)
        {
            // Codes are grouped: 1 to 3 send to the device, 11 to 14 read from it, 21 to 24 save,
            // 31 converts, 101 and 102 control capture, 201 runs a script. Codes 21 and 22 share
            // ExcuteSaveFile, which checks the code again to choose overwrite or append.
            switch (operate.SpecialOperateType)
            {
                case 1://下发指令
                    return ExcuteDownStringData(operate);
                case 2://图像下传
                    return ExcuteDownImage(operate);
                case 3://固件升级
                    return ExcuteRomUpdate(operate);
                case 11://读文件
                    return ExcuteFileRead(operate);
                case 12://读原图
                    return ExcuteGetImage(operate);
                case 13://读原图集
                    return ExcuteGetImages(operate);
                case 14://获取设备描述
                    return ExcuteGetDeviceInfo();
                case 21://覆盖文件保存
                case 22://追加文件保存
                    return ExcuteSaveFile(operate);
                case 23://保存原图
                    return ExcuteSaveImage(operate);
                case 24://保存原图集
                    return ExcuteSaveImages(operate);
                case 31://读取解码信息转文件保存
                    return ExcuteChangeStr2File();
                case 101://开启拍摄
                    return ExcuteCameraOn();
                case 102://关闭拍摄
                    return ExcuteCameraOff();
                case 201://执行选定脚本
                    return ExcuteSelectedScript(operate);
                default:
                    return new Result(false, "未知的特殊操作");
            }
        }

        private Result ExcuteGetDeviceInfo()
        {
            // Only TCP is accepted. The result mirrors the boolean from DeviceConnect.
            if (_isTcpConnect)
            {
                if (_infoSystem.DeviceConnect())
                {
                    return new Result(true, "设备信息获取成功");
                }
                else
                {
                    return new Result(false, "设备信息获取失败");
                }
            }
            return new Result(false, "该操作仅支持TCP");
        }

        private Result ExcuteSelectedScript(ActionOperate operate)
        {
           
            // "{D}" in the parameter becomes the current directory before the call. For example,
            // "{D}\run.bat" with current directory C:\Test invokes "C:\Test\run.bat". Exit code 0
            // counts as success.
            var scriptResult = CommonHelper.InvokeExcute(operate.SpecialOperateParameter.Replace("{D}",Environment.CurrentDirectory));
            return new Result(scriptResult.ExitCode == 0, string.Format("exitCode:{0}|message:{1}", scriptResult.ExitCode, scriptResult.Message));
        }

        private Result ExcuteCameraOff()
        {
            // Reports success whatever the device does, since CameraStop's outcome is not checked.
            _infoSystem.CameraStop();
            return new Result(true, "连续拍摄已关闭");
        }

        private Result ExcuteCameraOn()
        {
            // Passes InfoSystem's own ImageSize back in. Success is CameraStart's boolean, and
            // capture stops on operate 102 or on END and ErrorMessage responses in the handler.
            if (_infoSystem.CameraStart(_infoSystem.ImageSize,10000))
            {
                return new Result(true, "连续拍摄暂打开成功");
            }
            else
            {
                return new Result(false, "连续拍摄暂打开失败");
            }
        }

        private Result ExcuteSaveImages(ActionOperate operate)
        {
            string message = "保存原图集至" + operate.SpecialOperateParameter + "|";
            try
            {
                // Drains the whole queue. For example, parameter "img{#}.bmp" with three queued
                // images writes img0.bmp, img1.bmp and img2.bmp under the Script folder. A
                // parameter without "{#}" writes every image to the same name.
                if (imageQueue.Count>0)
                {
                    int count = 0;
                    while (imageQueue.Count>0)
                    {
                        string savename = Environment.CurrentDirectory + "/Script/" + operate.SpecialOperateParameter.Replace("{#}", count.ToString());
                        count++;
                        lock (imageQueue) FileHelper.StreamToFile(imageQueue.Dequeue(), savename);
                    }
                    return new Result(true, string.Format("{0}成功保存{1}张原图", message, count));
                }
                else
                {
                    return new Result(false, message + "缓存区无可保存图像");
                }
               
            }
            catch (Exception ex)
            {
                return new Result(false, message + ex.Message);
            }
        }

        private Result ExcuteChangeStr2File()
        {
            // Needs both a successful last read and non-empty hex. The hex is turned into bytes,
            // back into hex with spaces stripped, then into text for the save operates.
            if (isLastReadSuccess && lastReadHexStr.Length > 0)
            {
                lastReadFileStr = CommonUtils.HexToStr(CommonUtils.BytesToHex(CommonHelper.HexToBytes(lastReadHexStr)).Replace(" ",""));
                return new Result(true, "最近一次接收数据已转成文件");
                
            }
            else
            {
                return new Result(false, "最近一次接收失败,无法转换");
            }
        }

        private Result ExcuteSaveImage(ActionOperate operate)
        {
            string message = "保存原图至" + operate.SpecialOperateParameter + "|";
            try
            {
               
                  // "{#}" always becomes "0" here, so repeated calls with the same parameter
                  // overwrite one file.
                  string savename = Environment.CurrentDirectory + "/Script/" + operate.SpecialOperateParameter.Replace("{#}", "0");
                  if ( imageQueue.Count > 0)
                  {
                      // Only the oldest queued image is saved and removed. Any others stay queued.
                      lock (imageQueue) FileHelper.StreamToFile(imageQueue.Dequeue(), savename);
                      return new Result(true, message + "成功");
                  }
                  else
                  {
                      return new Result(false, message + "缓存区无可保存图像");
                  }
             
             }
            catch (Exception ex)
            {
                return new Result(false, message + ex.Message);
            }
        }

        private Result ExcuteSaveFile(ActionOperate operate)
        {
            string message = string.Empty;
            try
            {
                string savename=Environment.CurrentDirectory + "/Script/" + operate.SpecialOperateParameter;
               
                FileStream fs;
                // Code 21 creates or truncates the file. Code 22 appends and creates the file if
                // it is missing. An empty lastReadFileStr still creates or truncates the file but
                // writes no bytes.
                if (operate.SpecialOperateType == 21)
                {
                    message = "覆盖保存文件至" + operate.SpecialOperateParameter;
                    fs = new FileStream(savename, FileMode.Create);
                }
                else if (operate.SpecialOperateType == 22)
                {
                    message = "追加保存文件至" + operate.SpecialOperateParameter;
                    fs = new FileStream(savename, FileMode.Append, FileAccess.Write); 
                }
                else
                {
                    return new Result(false, "未知的保存操作");
                }
                byte[] bs =CommonUtils.Getbytes(lastReadFileStr);
                fs.Write(bs, 0, bs.Length);
                fs.Flush();
                fs.Close();
                return new Result(true, message);
            }
            catch (Exception ex)
            {
                return new Result(false, "文件保存失败" + ex.Message);
            }
        }

        private Result ExcuteGetImages(ActionOperate operate)
        {
            string message = operate.SpecialOperateParameter + "图像集获取|";
            if (!_isTcpConnect)
            {
                message += "只支持TCP";
                return new Result(false, message);
            }
            
            // Only "FAL" is handled. Every image in FailImageList is queued, and the queue keeps
            // only 20, so with 25 images the first 5 are dropped.
            if (operate.SpecialOperateParameter == "FAL")
            {
                var images = _infoSystem.GetLastFalImages();
                var result = CommonHelper.GetResponseResult(images.Result);
                if (result.Success)
                {
                    foreach (var image in images.FailImageList)
                    {
                        AddImage2Buffer(image.StreamImage);
                    }
                }
                return new Result(result.Success, message + result.Message);
            }
           
            message += "暂不支持的指令";
            return new Result(false, message);
        }

        private Result ExcuteGetImage(ActionOperate operate)
        {
            string message = operate.SpecialOperateParameter + "原图获取|";
            if (!_isTcpConnect)
            {
                message += "只支持TCP";
                return new Result(false, message);
            }
            // "LIM" calls GetLastImage and "SUC" calls GetLastSucImage. Any other value fails. An
            // image is queued only when the response result is a success.
            if (operate.SpecialOperateParameter == "LIM")
            {
                var image = _infoSystem.GetLastImage();
                var result = CommonHelper.GetResponseResult(image.Result);
                if (result.Success)
                {
                    AddImage2Buffer(image.StreamImage);
                }
                return new Result(result.Success, message + result.Message);
            }
            if (operate.SpecialOperateParameter == "SUC")
            {
                var image = _infoSystem.GetLastSucImage();
                var result = CommonHelper.GetResponseResult(image.Result);
                if (result.Success)
                {
                    AddImage2Buffer(image.StreamImage);
                }
                return new Result(result.Success, message + result.Message);
            }
            message += "暂不支持的指令";
            return new Result(false, message);
        }

        private Result ExcuteFileRead(ActionOperate operate)
        {
            string message = operate.SpecialOperateParameter + "文件读取|";
            if (!_isTcpConnect)
            {
                message += "只支持TCP";
                return new Result(false, message);
            }

            // Sends the parameter as a T-type command. The response Value becomes lastReadFileStr
            // on success, and a failure empties it so a later save does not write stale text.
            var response = _infoSystem.SendCommand(operate.SpecialOperateParameter, CommendTypes.T);
            var result = CommonHelper.GetResponseResult(response.Result);
            if (result.Success)
            {
                lastReadFileStr = response.Value;
            }
            else
            {
                lastReadFileStr = string.Empty;
            }
            return new Result(result.Success, message+result.Message);
        }

        private Result ExcuteRomUpdate(ActionOperate operate)
        {
            string message = operate.SpecialOperateParameter+"固件下传|";
            if (!_isTcpConnect)
            {
                 message += "只支持TCP";
                return new Result(false, message);
            }
            // The firmware file is looked up under the Rom folder of the current directory.
            // Success is FirmwareUpdate's boolean.
            string RomPath=Environment.CurrentDirectory + "/Rom/" + operate.SpecialOperateParameter;
            string filename = string.Empty;
           bool result= _infoSystem.FirmwareUpdate(RomPath, ref filename);
            return new Result(result, message + (result?"成功":"失败"));
        }

        private Result ExcuteDownImage(ActionOperate operate)
        {
            string message = operate.SpecialOperateParameter +"下传|";
            if (!_isTcpConnect)
            {
                message += "只支持TCP";
                return new Result(false, message);
            }
            // The image file to send is looked up under the Script folder of the current
            // directory.
            string savename=Environment.CurrentDirectory + "/Script/" + operate.SpecialOperateParameter;
            // Raw bytes are written to the socket before the SDK image download starts, followed
            // by the serial wait. A link the device has dropped fails the operate.
            try
            {
                TcpClient1.Send(new byte[] {0x02, 0x44, 0x0D, 0x44, 0x43, 0x50, 0x03 });
            }
            catch (SocketException ex)
            {
                return new Result(false, message + ex.Message);
            }
            Thread.Sleep(serialPortWaitTime);
            
            // Only a return value of 1 counts as success. Either way, the SDK's m_Message is added
            // to the result text.
            if (_infoSystem.ImageDown(savename, "DM0.bmp") == 1)
            {
             return new Result(true, message + _infoSystem.m_Message);
            }
            else
            {
                return new Result(false, message + _infoSystem.m_Message);
            }
           
        }

        private Result ExcuteDownStringData(ActionOperate operate)
        {
            string message = operate.SpecialOperateParameter +"下传|";
            if (!_isTcpConnect)
            {
                message += "只支持TCP";
                return new Result(false, message);
            }
            // Expects "<command> <hex>" separated by one space. For example, "ABC 0102" sends
            // command "ABC" with bytes 01 02. Extra spaces change the part count and fail the
            // check.
            string[] strs = operate.SpecialOperateParameter.Split(' ');
            if (strs.Length == 2 && strs[0].Length > 0 && strs[1].Length > 1)
            {
                var response = _infoSystem.SendCommand(strs[0], CommonHelper.HexToBytes(strs[1]), CommendTypes.WCommand);
                var result = CommonHelper.GetResponseResult(response.Result);
                return new Result(result.Success, message + result.Message);
            }
            else
            {
                return new Result(false, message + "要下发的数据存在问题");
            }
           }

        private Result TcpConnect(ActionOperate operate)
        {
            try
            {
                if (TcpClient1 != null && TcpClient1.Connected)
                {
                    defaultEndpoint = TcpClient1.RemoteEndPoint;
                }
                // TcpOperateType 0 connects. Any other value closes.
                if (operate.TcpOperateType == 0)
                {
                    //连接TCP
                    if (TcpClient1!=null && TcpClient1.Connected)
                    {
                        TcpClient1.Close();
                        _isTcpConnect = false;
                    }
                    TcpClient1 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    if (operate.RemoteAddress == "0.0.0.0:0")
                    {
                        TcpClient1.Connect(defaultEndpoint);
                    }
                    else
                    {
                        string[] strs=operate.RemoteAddress.Split(':');
                        // An address without a port, or with a port that is not a number, throws
                        // here and is reported through the catch as a failure.
                        TcpClient1.Connect(strs[0], int.Parse(strs[1]));
                    }
                    SetTcpConnect();
                    return new Result(true, string.Format("TCP成功连接至{0}", TcpClient1.RemoteEndPoint));
                }
                else
                {
                    if (TcpClient1 != null)
                    {
                        TcpClient1.Close();
                    }
                    // Cleared even when there was no socket, so the close path always reports
                    // success.
                    _isTcpConnect = false;
                    return new Result(true, "TCP连接关闭");
                }

            }
            catch (Exception ex)
            {
                return new Result(false, "TCP操作失败|"+ex.Message);
            }
        }

        private Result PortOpen(ActionOperate operate)
        {
            try
            {
                if (SerialPort1 != null)
                {
                    defaultPortName = SerialPort1.PortName;
                }
             // "COM0" resolves to the last port used, or "COM1" before any port has been opened.
             string portname = operate.ComPortName == "COM0" ? defaultPortName : operate.ComPortName;
                switch (operate.ComOperateType)
                {
                    // Types 0 and 1 both close any open port and open a new one at 115200 baud
                    // with the other SerialPort defaults.
                    case 0:
                        if (SerialPort1 != null && SerialPort1.IsOpen)
                        {
                            SerialPort1.Close();
                        }
                        SerialPort1 = new SerialPort(portname, 115200);
                        SerialPort1.Open();
                        _isComOpen = true;
                        return new Result(true, portname + "串口成功打开");
                    case 1:
                        if (SerialPort1 != null && SerialPort1.IsOpen)
                        {
                            SerialPort1.Close();
                        }
                        SerialPort1 = new SerialPort(portname, 115200);
                        SerialPort1.Open();
                        _isComOpen = true;
                        return new Result(true, portname + "串口成功打开");
                    case 2:
                        // Closing before any open leaves SerialPort1 null. The resulting exception
                        // comes back through the catch as a failure.
                        SerialPort1.Close();
                        _isComOpen = false;
                        return new Result(true, SerialPort1.PortName + "串口成功关闭");
                    default:
                        return new Result(false, "未知的串口操作");
                }
               
            }
            catch( Exception ex)
            {
                return new Result(false, "串口操作失败|" + ex.Message);
            }   
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="operate">操作对象</param>
        /// <returns>成功与否</returns>
        private Result ExectuteSendOperate(ActionOperate operate)
        {
            string message = string.Empty;
            try
            {
                message = "发送指定数据" + operate.SendHexStr;
                byte[] datas = CommonHelper.HexToBytes(operate.SendHexStr);
                // ClientNumber 0 uses TCP if connected, else serial, else fails. Number 1 forces
                // TCP and 2 forces serial whatever the flags say. Any other value sends nothing
                // yet reports success.
                switch (operate.ClientNumber)
                {
                    case 0: //默认通道发送
                      if (_isTcpConnect)
                      {
                          TcpClient1.Send(datas);
                      }
                      else if (_isComOpen)
                      {
                          SerialPort1.Write(datas, 0, datas.Length);
                      }
                      else
                      {
                          isLastSendSuccess = false;
                          message += "错误|没有可用的连接";
                          return new Result(isLastSendSuccess, message);
                      }
                        break;
                       
                    case 1: //TCP连接发送
                      
                            TcpClient1.Send(datas);
                     
                        break;

                    case 2: //串口发送
                      
                            SerialPort1.Write(datas, 0, datas.Length);
                     
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                isLastSendSuccess = false;
                message = message + "错误|" + ex.Message;
                return new Result(isLastSendSuccess, message);
            }
          
            // Reached after any branch that did not return or throw, including the unknown
            // ClientNumber branch.
            isLastSendSuccess = true;
            return new Result(isLastSendSuccess, message);
        }
        /// <summary>
        /// 执行读取操作
        /// </summary>
        /// <param name="operate">操作对象</param>
        /// <returns>成功与否</returns>
        private Result ExcuteReadOperate(ActionOperate operate)
        {
            string message = string.Empty;
            try
            {
                // A negative TimeOut uses DefaultTimeOut. Zero selects the flush mode of the read
                // helpers, which returns empty data. A positive value is used as given.
                if (operate.TimeOut < 0)
                {
                    return ReadData(operate.ClientNumber,DefaultTimeOut);
                }
                else if (operate.TimeOut == 0)
                {
                    return ReadData(operate.ClientNumber, 0);
                }
                else
                {
                    return ReadData(operate.ClientNumber, operate.TimeOut);
                }
            }
            catch (Exception ex)
            {
                isLastReadSuccess = false;
                message = message + "错误|" + ex.Message;
                return new Result(isLastReadSuccess, message);
            }
        }

        /// <summary>
        /// Used for EndSuccess and Canceled, which carry index 0, result 0 and an empty message.
        /// </summary>
        private void RaiseTestResultChangedEvent(TestResultType resultType)
        {
            RaiseTestResultChangedEvent(resultType, 0, 0, string.Empty);
        }

        private void RaiseTestResultChangedEvent(TestResultType resultType, int index, int result, string message)
        {
            // With no subscribers this is a no-op.
            if (TestResultChanged != null)
            {
                TestResultChanged(this, new TestResultChangedEventArgs(resultType, index, result, message));
            }
        }

        private Result ReadData(int clientNumber,int timeOut)
        {
            // Cleared before the read, so a timeout or error leaves ReceiveContent conditions
            // comparing against an empty string.
            lastReadHexStr = string.Empty;
            string message = string.Empty;
            try
            {
                // Channel numbers match ExectuteSendOperate. An unknown number reads nothing and
                // reports success with empty data.
                switch (clientNumber)
                {
                    case 0: //默认通道操作
                        if (_isTcpConnect)
                        {
                           lastReadHexStr=TcpReadData(timeOut);
                           message = "TCP接收数据为：" + lastReadHexStr;
                        }
                        else if (_isComOpen)
                        {
                            lastReadHexStr = SerialPortReadData(timeOut); 
                            message = "串口接收数据为：" + lastReadHexStr;
                        }
                        else
                        {
                             isLastReadSuccess = false;
                            message += "错误|没有可用的连接";
                            return new Result(isLastReadSuccess, message);
                        }
                        break;

                    case 1: //TCP连接操作
                       lastReadHexStr= TcpReadData(timeOut);
                       message = "TCP接收数据为：" + lastReadHexStr;
                        break;

                    case 2: //串口操作
                        lastReadHexStr = SerialPortReadData(timeOut);
                        message = "串口接收数据为：" + lastReadHexStr;
                        break;
                    default:
                        break;
                }
                // A flush (timeOut 0) also lands here, so it counts as a successful read of empty
                // data.
                isLastReadSuccess = true;
                return new Result(isLastReadSuccess, message);
            }
            catch (Exception ex)
            {
                isLastReadSuccess = false;
                return new Result(isLastReadSuccess,ex.Message);
            }
        }

        private string TcpReadData(int timeOut)
        {
            // Discards only the bytes already buffered. Anything arriving later is still read by
            // the next read.
            if (timeOut == 0)//将缓存数据全部清掉
            {
                if (TcpClient1.Available > 0)
                {
                    TcpClient1.Receive(new byte[TcpClient1.Available]);
                }
                return string.Empty;
            }
            byte[] buffer = new byte[2048];
            TcpClient1.ReceiveTimeout = timeOut;
            // One Receive returns whatever has arrived, up to 2048 bytes, which may be less than a
            // whole reply. A timeout throws SocketException, which ReadData turns into a failed
            // read. A closed peer returns 0 bytes, giving an empty string.
            int bytesRead = TcpClient1.Receive(buffer);
            return CommonUtils.BytesToHex(buffer, 0, bytesRead).Replace(" ","");
        }
        private string SerialPortReadData(int timeOut)
        {
            if (timeOut == 0)
            {
                SerialPort1.DiscardInBuffer(); //丢弃串口接收缓存
                SerialPort1.DiscardOutBuffer(); //丢弃串口发送缓存
                return string.Empty;
            }
            SerialPort1.ReadTimeout = timeOut;
            byte[] buffer = new byte[2048];
            // Polls about once per millisecond for up to timeOut + 1 checks. For example, timeOut
            // 1000 means at most 1001 checks. Because Thread.Sleep(1) can sleep longer than 1 ms,
            // the real wait may exceed timeOut ms.
            for (int i = 0; i <= timeOut; i++)//超时设置
            {
                if (SerialPort1.BytesToRead > 0)
                {
                    break;
                }
                else if (i == timeOut)
                {
                   throw new TimeoutException(string.Format("串口数据读取超时|{0}ms", timeOut));
                }
                Thread.Sleep(1);
            }
            // Waits a further 50 ms after the first byte so the rest of the frame can arrive
            // before the single Read.
            Thread.Sleep(serialPortWaitTime);
            // Reads at most 2048 bytes. Anything beyond that stays in the port buffer for the next
            // read.
            int bytesRead = SerialPort1.Read(buffer, 0, SerialPort1.BytesToRead < 2048 ? SerialPort1.BytesToRead : 2048);
            return CommonUtils.BytesToHex(buffer,0,bytesRead).Replace(" ","");//获得十六进制形式，便于查看
        }

        private void AddImage2Buffer(MemoryStream memoryStream)
        {
            // The lock covers both the check and the enqueue, so the callback thread and the test
            // thread cannot push the count past 20. At 20 entries, adding one drops the oldest and
            // the count stays at 20.
            lock (imageQueue)
            if (imageQueue.Count>=20)
            {
                imageQueue.Dequeue();
                imageQueue.Enqueue(memoryStream);
            }
            else
            {
                imageQueue.Enqueue(memoryStream);
            }
            
        }
    #endregion
    }
}
