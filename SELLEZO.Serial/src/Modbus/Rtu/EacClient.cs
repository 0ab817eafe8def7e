/*
 * Extends the Modbus RTU client with a device log fetch. UpdateModelName reads a model name from
 * the register map and derives the communication type and the log-info reply length from it. The
 * asynchronous UpdateLogInfo stops cyclic polling and runs the synchronous overload on a
 * BackgroundWorker. That overload sends two requests, stores the replies in AlarmLogDataList,
 * resumes polling and passes its messages through e.Result. The completion handler then calls
 * OnGetLog and the one registered callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SELLEZO.Forms;
using SELLEZO.Serial.Data;
using SELLEZO.Serial.Properties;

namespace SELLEZO.Serial.Modbus.Rtu
{
    /// <summary>
    /// EAC用クライアント
    /// </summary>
    public class EacClient : Client
    {
        private event ReceiveHandler GetLogCompleted;
        private BackgroundWorker GetLogWorker = new BackgroundWorker();
        public AlarmLogDataList AlarmLogDataList = new AlarmLogDataList();
        /// <summary>
        /// Each value except Unknown is cast to int and used as the byte capacity of the log-info
        /// reply.
        /// </summary>
        public enum LogInfoLengthTypes{
            Unknown = -1,
            NoMaintenance = 18,
            Maintenance = 34
        };

        public LogInfoLengthTypes LogInfoLength { get; private set; }
        public string ModelName { get; private set; }
        public CommunicationTypes CommunicationType { get; private set; } = CommunicationTypes.None;

        /// <summary>
        /// Maps each communication type to the resource string expected as the B code in a model
        /// name; GetCommunicationType searches it by value.
        /// </summary>
        private static readonly Dictionary<CommunicationTypes, string> CommunitcationDictionary = new Dictionary<CommunicationTypes, string>()
        {
            {CommunicationTypes.ParallelIO, Resources.CommunicationTypePIO},
            {CommunicationTypes.IOLink, Resources.CommunicationTypeIOL}
        };

        public void UpdateModelName()
        {
            // Reads 16 register units starting at 988, decodes them as ASCII and removes NUL
            // padding. ModelName must be set before GetLogInfoLength runs, because it reads the
            // property.
            ModelName = System.Text.Encoding.ASCII.GetString(Register.Read(988, 16).ToArray()).Replace("\0", string.Empty) ?? "";
            CommunicationType = GetCommunicationType(ModelName);
            LogInfoLength = GetLogInfoLength(ModelName);
        }

        private LogInfoLengthTypes GetLogInfoLength(string modelName)
        {
            if (GetCommunicationType(ModelName) == CommunicationTypes.ParallelIO)
            {
                // Parallel-I/O units whose version word is below the resource threshold get the
                // shorter reply length; all other models get the maintenance length.
                if(Register.ReadWord<uint>(0x00900C) < uint.Parse(Resources.ParallelIOVersionWithoutMainte))
                {
                    return LogInfoLengthTypes.NoMaintenance;
                }
                else
                {
                    return LogInfoLengthTypes.Maintenance;
                }
            }
            else
            {
                return LogInfoLengthTypes.Maintenance;
            }
        }

        public enum CommunicationTypes
        {
            None,
            ParallelIO,
            IOLink,
        }

        public EacClient(ClientPort port) : base(port)
        {
            GetLogWorker.DoWork += GetLogWorker_DoWork;
            GetLogWorker.RunWorkerCompleted += GetLogWorker_RunWorkerCompleted;
        }

        public CommunicationTypes GetCommunicationType(string modelName)
        {
            // Group 1 captures the two-letter B code, so a name ending in -12-BA yields BA. Any X
            // option suffix after it is allowed and ignored.
            Regex r = new Regex(@"EQ.*-[1-9][0-9]?[0-9]?[0-9]?(?:-(B[A-Z]))?(?:-X[A-Z]?[1-9][0-9]?[0-9]?[0-9]?)?$");
            var mc = r.Matches(modelName);
            var type = CommunicationTypes.None;
            if (mc.Count == 1)
            {
                // If no dictionary value equals the captured code, FirstOrDefault returns a
                // default pair whose key is None.
                type = CommunitcationDictionary.FirstOrDefault(i => i.Value == mc[0].Groups[1].Value).Key;
            }
            return type;
        }

        private void GetLogWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var argument = e.Result as ReceiveEventArgs;
            if (e.Cancelled == true)
            {
                argument.ErrorCode = ErrorCode.Canceled;
            }
            // OnGetLog runs before the caller's callback.
            OnGetLog(argument);
            GetLogCompleted?.Invoke(this, argument);
        }

        /// <summary>
        /// クライアントのディープコピーを行います。
        /// </summary>
        /// <returns></returns>
        public override Client DeepCopy()
        {
            var client = (EacClient)Common.DeepCopy(this);
            // Register and AlarmLogDataList are replaced on the new client by copies of their own.
            client.Register = (Register)Common.DeepCopy(Register);
            client.AlarmLogDataList = (AlarmLogDataList)Common.DeepCopy(AlarmLogDataList);
            return client;
        }

        /// <summary>
        /// ログ情報を非同期で取得します。(callback関数はUIスレッドで呼び出されます)
        /// </summary>
        /// <param name="callback"></param>
        public void UpdateLogInfo(ReceiveHandler callback)
        {
            // A call made while a fetch is running is ignored, and its callback is never invoked.
            if (GetLogWorker.IsBusy == false)
            {
                // ログ情報取得中は、周期的通信は止める
                EnableCyclicTimer(false);
                // Clearing the event first leaves only this call's callback subscribed.
                GetLogCompleted = null;
                GetLogCompleted += callback;
                GetLogWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// ログ情報を同期的に取得します。
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public ErrorCode UpdateLogInfo(DoWorkEventArgs e)
        {
            var result = ErrorCode.ReplyTimeoutError;

            var argument = new ReceiveEventArgs(result, 0, 0, null);

            EnableCyclicTimer(false);


            try
            {
                var logInfoMessage = new MessageFrame
                {
                    ErrorCodeMask = 0x23, //AlarmOccurred Busy Operating
                };
                logInfoMessage.SetQueryInformation(new List<byte> { 0x7E, /* ~ */ 0x4C /* L */, 0x4F /* O */, 0x47 /* G */, (byte)'I', (byte)'N', (byte)'F', (byte)'O' }, true, true);
                logInfoMessage.SetQueryMessage(StationAddress);
                // The reply capacity follows LogInfoLength, 18 or 34 bytes depending on model and
                // version.
                logInfoMessage.Response.First().MessageCapacity = (int)LogInfoLength;
                result = this.DeliverMessage(logInfoMessage).Result;
                argument.MessageList.Add(logInfoMessage);

                // The alarm request is sent only when the info request succeeded and
                // AlarmLogDataList accepted its reply; otherwise the info result is returned as
                // is.
                if ((result == ErrorCode.Success) && (AlarmLogDataList.SetInfo(logInfoMessage.Response[0].Message) == true))
                {
                    var alarmLogMessage = new MessageFrame
                    {
                        ErrorCodeMask = 0x23, //AlarmOccurred Busy Operating
                    };
                    alarmLogMessage.SetQueryInformation(new List<byte> { 0x7E, /* ~ */ 0x4C /* L */, 0x4F /* O */, 0x47 /* G */, (byte)'A', (byte)'L', (byte)'R', (byte)'M' }, true, true);
                    alarmLogMessage.SetQueryMessage(StationAddress);
                    alarmLogMessage.Response.First().MessageCapacity = 2050;
                    result = this.DeliverMessage(alarmLogMessage).Result;
                    argument.MessageList.Add(alarmLogMessage);
                    // The alarm data is stored only on success, and result then carries the alarm
                    // request's code.
                    if(result == ErrorCode.Success)
                    {
                        AlarmLogDataList.SetData(alarmLogMessage.Response[0].Message);
                    }
                }
            }
            catch (Exception)
            {
                // A delivery or an alarm list that fails ends the fetch as an I/O error, and
                // polling is resumed all the same.
                result = ErrorCode.IoError;
            }
            // Polling resumes whatever the outcome, and the argument placed in e.Result is what
            // the completion handler reads.
            EnableCyclicTimer(true);
            argument.ErrorCode = result;
            e.Result = argument;
            return result;
        }

        private void GetLogWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the return value is dropped because the outcome travels
            // in e.Result.
            UpdateLogInfo(e);

        }

    }
}
