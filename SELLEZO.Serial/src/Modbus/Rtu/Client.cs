/*
 * Implements a Modbus RTU client that sends query frames over a shared serial port and decodes the
 * replies into its Register and Coils stores. Callers send one-off frame groups through a
 * BackgroundWorker (SendMessages), poll repeatedly with SendCyclicMessage, or call the synchronous
 * and monitor delivery methods directly. Every delivery path first claims the port's shared IsBusy
 * flag through SetBusy and releases it in a finally block. Each query index of a frame is written,
 * then its reply is read with a 100 ms inter-byte timeout and retried up to the frame's SendCount.
 * Results go back to callers through ReceiveEventArgs, frame callbacks and the GetLog and
 * GetCyclicLog events.
 */
using SELLEZO.Forms;
using SELLEZO.Serial.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace SELLEZO.Serial.Modbus.Rtu {
    /// <summary>
    /// Modbus Rtu クライアント
    /// </summary>
    public class Client : IDisposable, ICloneable {
#pragma warning disable CS1591
        /// <summary>
        /// Written into query messages by SetQueryMessage when cyclic frames are assigned, in the
        /// worker before delivery, and in SyncDeliverMessage, so a later change does not alter
        /// cyclic queries that were already built.
        /// </summary>
        [Browsable(true)]
        [Category("通信")]
        [Description("通信相手のIDです。")]
        [DefaultValue(typeof(uint), "1")]
        public uint StationAddress { set; get; } = 1;

        [Browsable(true)]
        [Category("通信")]
        [Description("使用するボーレートです。")]
        [DefaultValue(typeof(uint), "38400")]
        public int BaudRate { set; get; } = 38400;

        public bool IsActive { get; set; }
        public bool IsOffline { get; set; }

        [Browsable(true)]
        [Category("通信")]
        [Description("クエリ送信後、レスポンスの受信を開始するまでの遅延時間を設定します。")]
        [DefaultValue(typeof(uint), "255")]
        public uint FrameDelay { set; get; } = 5;

        [Browsable(true)]
        [Category("通信")]
        [Description("Modbusプロトコルに於けるサイレントインターバルを定義します。設定は、3.5charを基準にした倍数を指定します。")]
        [DefaultValue(typeof(uint), "100")]
        public uint FrameSilence { set; get; } = 1;
        /// <summary>
        /// Receive paths decode each successful reply and pass it to StoreResponse for both this
        /// store and Coils.
        /// </summary>
        public Register Register = new Register();
        public Coils Coils = new Coils();
        /// <summary>
        /// Starts true so that the first SendCyclicMessage call builds its snapshot of the cyclic
        /// frames.
        /// </summary>
        private bool isUpdateMessageFrames = true;
        /// <summary>
        /// Holds one event-args object per cyclic frame group, kept at the same index as
        /// sendMessageFrames.
        /// </summary>
        private readonly List<ReceiveEventArgs> argsList = new List<ReceiveEventArgs>();
        /// <summary>
        /// Deep-copied snapshot of the cyclic frames that the polling loop actually sends; the
        /// public list is only copied again after it is reassigned.
        /// </summary>
        private MessageFramesList sendMessageFrames;
        private MessageFramesList cyclicMessageFrames = new MessageFramesList();
        private readonly object lockCyclicObj = new object();

        private BackgroundWorker SendMessagesWorker = new BackgroundWorker();

        /// <summary>
        /// Delegates to the port, so all clients sharing one ClientPort see a single busy flag;
        /// with no Parent it reads as busy and writes are ignored.
        /// </summary>
        private bool IsBusy {
            get  {
                return Parent?.IsBusy ?? true;
            }
            set {
                if(Parent!=null) { 
                    Parent.IsBusy = value;
                }
            }
        }
        public ClientPort Parent { get; private set; }

        public MessageFramesList CyclicMessageFrames {
            get {
                return cyclicMessageFrames;
            }
            set {
                // Under the lock, the new list is flagged for resnapshot and every message is set
                // to one attempt and given a query built with the current StationAddress.
                lock (lockCyclicObj) {
                    cyclicMessageFrames = value;
                    isUpdateMessageFrames = true;
                    if(value != null) {
                        foreach (var messages in value) {
                            foreach (var message in messages) {
                                message.SendCount = 1;
                                message.SetQueryMessage(this.StationAddress);
                            }
                        }
                    }
                }
            }
        }

        public event ReceiveHandler GetCyclicLog;
        public event ReceiveHandler GetLog;

        /// <summary>
        /// Fallback lock target for SetBusy when the client has no Parent.
        /// </summary>
        private readonly object lockObj = false;

        public Client() {
            SendMessagesWorker.DoWork += SendMessagesWorker_DoWork;
            SendMessagesWorker.RunWorkerCompleted += SendMessagesWorker_RunWorkerCompleted;
        }

        public Client(ClientPort port) : this() {
            Parent = port;
        }

#pragma warning restore CS1591

        /// <summary>
        /// メッセージを送信します。
        /// </summary>
        /// <param name="messages">送信メッセージ フレーム</param>
        /// <returns>成功:true 失敗:false</returns>
        public bool SendMessages(MessageFrames messages) {
            // A request made while the worker is still running is not queued; the caller gets
            // false and must retry.
            if (!SendMessagesWorker.IsBusy) {
                SendMessagesWorker.RunWorkerAsync(messages);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 定周期通信（コイル、レジスタ読み込みなど）の有効化を行います。
        /// </summary>
        /// <param name="enabled">有効:true、無効:false</param>
        public void EnableCyclicTimer(bool enabled) {
            Parent?.EnableCyclicTimer(enabled);
        }

        /// <summary>
        /// メッセージを送信する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendMessagesWorker_DoWork(object sender, DoWorkEventArgs e) {
            MessageFrames messages = e.Argument as MessageFrames;
            // Starts as a reply timeout so the args carry a failure code until delivery replaces
            // it.
            ReceiveEventArgs args = new ReceiveEventArgs(ErrorCode.ReplyTimeoutError, messages.Count, 0, null);
            // Cyclic polling is paused on the port for the whole delivery and resumed afterwards,
            // so polling frames do not interleave with this group.
            EnableCyclicTimer(false);
            foreach (var message in messages) {
                if (message.NeedAddId) {
                    message.SetQueryMessage(this.StationAddress);
                }
            }
            var task = DeliverMessage(messages);
            try {
                // Blocks the worker thread until the asynchronous delivery finishes.
                args.ErrorCode = task.Result;
            }
            catch (AggregateException) {
                // A delivery that throws is reported as an I/O error and the worker goes on.
                args.ErrorCode = ErrorCode.IoError;
            }
            args.MessageList.AddRange(messages);
            messages.OnReceiveProgress(this, args);

            OnGetLog(args);
            // Progress handlers see Value 0 and the completion handler sees Value 1.
            args.Value++;
            EnableCyclicTimer(true);
            // The completion handler calls OnReceiveCompleted through MessageList, so it must
            // refer to the group that was sent.
            args.MessageList = messages;
            e.Result = args;
        }
        protected void OnGetLog(ReceiveEventArgs args) => GetLog?.Invoke(this, args);
        /// <summary>
        /// メッセージの送信がキャンセルが終わった場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendMessagesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            var args = e.Result as ReceiveEventArgs;
            if (e.Cancelled) {
                // Overrides whatever code the delivery produced.
                args.ErrorCode = ErrorCode.Canceled;
            }
            args.MessageList.OnReceiveCompleted(this, args);
        }
        #region ICloneable メンバ

        /// <summary>
        /// 現在のインスタンスの浅いコピーを作成します。
        /// </summary>
        /// <returns></returns>
        public object Clone() {
            // Shallow copy, so the clone shares the Register, Coils, worker, port, event handlers
            // and cyclic lists with this instance.
            return MemberwiseClone();
        }
        #endregion
        /// <summary>
        /// 現在のインスタンスのディープコピーを作成します。
        /// </summary>
        /// <returns></returns>
        public virtual Client DeepCopy() {
            return (Client) Common.DeepCopy(this);
        }
        #region IDisposable メンバ

        /// <summary>
        /// すべてのリソースを開放します。
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        /// <summary>
        /// このクラスによって使用されているすべてのリソースを開放します。
        /// </summary>
        protected virtual void Dispose(bool dispoising) {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!this._disposed) {
                if (dispoising) {
                    this.Register = null; 
                    this.Coils = null;
                    this.Parent = null;
                    this.SendMessagesWorker.Dispose();
                }
                this._disposed = true;
            }
        }

        /// <summary>
        /// 定周期にてメッセージを送信する
        /// </summary>
        /// <returns>成功:ErrorCode.Success</returns>
        public async Task<ErrorCode> SendCyclicMessage() {
            var ret = ErrorCode.InvalidFrameError;
            // A reassigned cyclic list is copied here, and the index and per-group args are reset,
            // so the round restarts from the first group.
            if(isUpdateMessageFrames) {
                isUpdateMessageFrames = false;
                lock (lockCyclicObj) {
                    argsList.Clear();
                    cyclicIndex = 0;
                    sendMessageFrames = CyclicMessageFrames?.DeepCopy();
                    if (sendMessageFrames != null) {
                        foreach(var messages in sendMessageFrames) {
                            argsList.Add(new ReceiveEventArgs(ErrorCode.ReplyTimeoutError,1,1, messages));
                        }
                    }
                }
            }
            // Sends one frame group per call in round-robin order; with three groups successive
            // calls send 0, 1, 2, 0, and so on.
            if (0 < sendMessageFrames?.Count) {
                var index = cyclicIndex;
                // Wraps back to the first group once the index passes the end.
                if (sendMessageFrames.Count <= index) {
                    index = 0;
                    cyclicIndex = 0;
                }
                ret = await DeliverMessage(sendMessageFrames[index]);
                argsList[index].ErrorCode = ret;
                // The same args object per group is reused on every round; only its ErrorCode is
                // updated.
                sendMessageFrames[index].OnReceiveCompleted(this, argsList[index]);
                GetCyclicLog?.Invoke(this, argsList[index]);
                cyclicIndex++;
            }
            return ret;
        }
        private int cyclicIndex = 0;
        /// <summary>
        /// Wraps a single frame in a group so it takes the same delivery path.
        /// </summary>
        public Task<ErrorCode> DeliverMessage(MessageFrame frame) => DeliverMessage(new MessageFrames(frame));

        private void SetBusy() {
            lock (Parent ?? lockObj) {
                // Spins until the shared port is free and then claims it. The lock is taken on the
                // port, so clients on one port check and claim its IsBusy flag one at a time.
                while (IsBusy) { }
                IsBusy = true;
            }
        }
        /// <summary>
        /// メッセージ フレーム群のメッセージを取得する
        /// </summary>
        /// <param name="frames">メッセージ フレーム群</param>
        /// <returns>成功:ErrorCode.Success</returns>
        public async Task<ErrorCode> DeliverMessage(MessageFrames frames) {
            var err = ErrorCode.PortNoAccess;
            // The busy flag is claimed before the work and cleared in finally, so an exception
            // does not leave the port marked busy.
            SetBusy();
            try {
                // Runs the static delivery on a pool thread, passing this client's port and stores
                // explicitly; ConfigureAwait(false) lets the continuation run without the caller's
                // context.
                err = await Task.Run(() => { return AsyncDeliverMessage(this.Parent, frames, Register, Coils); }).ConfigureAwait(false);
            }
            finally {
                IsBusy = false;
            }
            return err;
        }
        /// <summary>
        /// メッセージ フレーム群のメッセージを取得する(同期版)
        /// </summary>
        /// <param name="frames">メッセージ フレーム群</param>
        /// <returns>成功:ErrorCode.Success</returns>
        public ErrorCode SyncDeliverMessage(MessageFrames frames) {
            // Unlike the asynchronous path, this method sets the station address itself, then
            // stops at the first frame that fails.
            var err = ErrorCode.Success;
            SetBusy();
            try {
                foreach (var frame in frames) {
                    if (frame.NeedAddId) {
                        frame.SetQueryMessage(this.StationAddress);
                    }
                    err = TransceiveMessage(frame);
                    if (err != ErrorCode.Success) {
                        break;
                    }
                }
            }
            finally {
                IsBusy = false;
            }
            return err;
        }
#pragma warning disable CS1591
        /// <summary>
        /// Each frame gets one attempt on query index 0 only, and no station address is added here.
        /// </summary>
        public ErrorCode MonitorDeliverMessage(MessageFrames frames) {
            var err = ErrorCode.Success;
            SetBusy();
            try {
                foreach (var frame in frames) {
                    err = MonitorTransceiveMessage(frame);
                    // Stops at the first frame that fails, so a later success cannot hide it.
                    if (err != ErrorCode.Success) {
                        break;
                    }
                }
            }
            finally {
                IsBusy = false;
            }
            return err;
        }
        public static ErrorCode AsyncDeliverMessage(ClientPort parent, MessageFrames frames, Register reg, Coils coils) {
            var err = ErrorCode.Success;
            // Frames are delivered in order, and the first error ends the group and is returned.
            foreach (var frame in frames) {
                err = AsyncTransceiveMessage(parent, frame, reg, coils);
                if (err != ErrorCode.Success) {
                    break;
                }
            }
            return err;
        }
        public static ErrorCode AsyncTransceiveMessage(ClientPort parent, MessageFrame frame, Register reg, Coils coils) {
            var err = ErrorCode.Success;
            // Query i is paired with Response[i]; each query gets up to SendCount attempts, and a
            // SendCount of zero skips it and leaves the result Success.
            for (int i = 0; i < frame.Query.Count; i++) {
                var count = frame.SendCount;
                while (count > 0) {
                    err = AsyncSend(i, parent, frame);
                    if (err == ErrorCode.Success) { 
                        err = AsyncReceive(i, parent, frame, reg, coils);
                    }
                    if (err == ErrorCode.Success) {
                        break;
                    }
                    count--;
                    // With SendCount 3 and every attempt failing, the sequence is try, 1 ms, try,
                    // 1 ms, try, and the last error is returned.
                    if (count > 0) {
                        Thread.Sleep(1);
                    }
                }
                // A query that fails every attempt ends the frame, so later queries are not sent.
                if (err != ErrorCode.Success) {
                    break;
                }
            }
            return err;
        }
        public ErrorCode TransceiveMessage(MessageFrame frame) {
            var err = ErrorCode.Success;
            for (int i = 0; i < frame.Query.Count; i++) {
                var count = frame.SendCount;
                while (count > 0) {
                    err = Send(i, frame);
                    if (err == ErrorCode.Success) {
                        err = Receive(i, frame);
                    }
                    if (err == ErrorCode.Success) {
                        break;
                    }
                    count--;
                    if (count > 0) {
                        Thread.Sleep(1);

                    }
                    // Every failed attempt adds 5 ms, so retries are spaced by 6 ms and the final
                    // failure still waits 5 ms.
                    Thread.Sleep(5);
                }
                if (err != ErrorCode.Success) {
                    break;
                }
            }
            return err;
        }
        public ErrorCode MonitorTransceiveMessage(MessageFrame frame) {
            var err = ErrorCode.Success;
            // Uses query index 0 and a single attempt, with no retry loop.
            err = Send(0, frame);
            if (err == ErrorCode.Success) {
                err = ReceiveMonitor(0, frame);
            }
            return err;
        }
        private static ErrorCode AsyncSend(int i, ClientPort parent, MessageFrame frame) {
            var err = ErrorCode.Success;
            if (parent.IsOpen) {
                try {
                    //送信バッファのクリア
                    frame.Response[i].Message.Clear();
                    // Both port buffers are discarded so stale bytes from an earlier exchange are
                    // not read as this reply.
                    parent.DiscardOutBuffer();
                    parent.DiscardInBuffer();
                    try {
                        // Timestamps the query just before it is written.
                        frame.Query[i].Date = DateTime.Now;
                        parent.Write(frame.Query[i].Message.ToArray(), 0, frame.Query[i].Message.Count);
                    }
                    catch (Exception) {
                        err = ErrorCode.PortNotAvail;
                    }
                }
                catch (Exception) {
                    err = ErrorCode.PortNotAvail;
                }
            }
            else {
                // A closed port fails at once without writing anything.
                err = ErrorCode.PortNotAvail;
            }
            return err;
        }
        private ErrorCode Send(int i, MessageFrame frame) {
            var err = ErrorCode.Success;
            if (Parent.IsOpen) {
                try {
                    //送信バッファのクリア
                    frame.Response[i].Message.Clear();
                    Parent.DiscardOutBuffer();
                    Parent.DiscardInBuffer();
                    frame.Query[i].Date = DateTime.Now;
                    Parent.Write(frame.Query[i].Message.ToArray(), 0, frame.Query[i].Message.Count);
                }
                catch {
                    err = ErrorCode.PortNotAvail;
                }
            }
            else {
                err = ErrorCode.PortNotAvail;
            }
            return err;
        }

        protected static ErrorCode AsyncReceive(int i, ClientPort parent, MessageFrame frame, Register reg, Coils coils) {
            var err = ErrorCode.Success;
            try {
                // The buffer's Capacity is taken as the full reply length.
                int size = frame.Response[i].Message.Capacity;
                if (err == ErrorCode.Success) {
                    // Reads the short error-reply length first, then reads the rest of the full
                    // length; with a capacity of 8 and an error length of 5, it reads 5 bytes and
                    // then 3.
                    err = AsyncReceiveData(parent, frame.Response[i].Message, frame.ErrorResponseLength);
                }
                if (err == ErrorCode.Success && frame.ErrorResponseLength < size) {
                    err = AsyncReceiveData(parent, frame.Response[i].Message, (uint)(size - frame.Response[i].Message.Count));
                }
                // The reply time is stamped whether or not the read succeeded.
                frame.Response[i].Date = DateTime.Now;
                if (err == ErrorCode.Success) {
                    // The decode result becomes the return code, but both stores are still given
                    // the response after it.
                    err = frame.UpdateData(i);
                    frame.StoreResponse(reg, i);
                    frame.StoreResponse(coils, i);
                }
            }
            catch (Exception) {
            }
            return err;
        }
        protected ErrorCode Receive(int i, MessageFrame frame) {
            var err = ErrorCode.Success;
            try {
                int size = frame.Response[i].Message.Capacity;
                if (err == ErrorCode.Success) {
                    err = ReceiveData(frame.Response[i].Message, frame.ErrorResponseLength);
                }
                if (err == ErrorCode.Success && frame.ErrorResponseLength < size) {
                    err = ReceiveData(frame.Response[i].Message, (uint)(size - frame.Response[i].Message.Count));
                }
                frame.Response[i].Date = DateTime.Now;
                if (err == ErrorCode.Success) {
                    err = frame.UpdateData(i);
                    frame.StoreResponse(Register, i);
                    frame.StoreResponse(Coils, i);
                }
            }
            catch (Exception) {
            }
            return err;
        }
        protected ErrorCode ReceiveMonitor(int i, MessageFrame frame) {
            var err = ErrorCode.Success;
            try {
                int size = frame.Response[i].Message.Capacity;
                // Reads the whole expected length in one phase instead of the
                // error-length-then-rest split.
                err = ReceiveMonitorData(frame.Response[i].Message, (uint)size);
                frame.Response[i].Date = DateTime.Now;
                if (err == ErrorCode.Success) {
                    // Decoded and stored before returning, so a decode error is returned and the
                    // next send cannot clear the reply first.
                    err = frame.UpdateData(i);
                    frame.StoreResponse(Register, i);
                    frame.StoreResponse(Coils, i);
                }
            }
            catch (Exception) {
            }
            return err;
        }

        /// <summary>
        /// データを受信する
        /// </summary>
        /// <param name="recvDataBuf"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        protected static ErrorCode AsyncReceiveData(ClientPort parent, List<byte> recvDataBuf, uint len) {
            var err = ErrorCode.Success;
            int rcvlen = 0;
            try {
                using (var rcvTimer = new MmTimer()) {
                    const uint TimeoutMs = 100;
                    // The 100 ms deadline is rearmed after every byte, so it limits the silence
                    // between bytes, not the total reply time.
                    rcvTimer.SetExpireMs(TimeoutMs);

                    while (len > 0) {
                        // Checked on each pass so a port that closes mid-reply ends the wait with
                        // PortNotAvail instead of a timeout.
                        if (!parent.IsOpen) {
                            return ErrorCode.PortNotAvail;
                        }
                        rcvlen = parent.BytesToRead;
                        if (rcvlen > 0) {
                            rcvTimer.Enabled = false;
                            // Reads no more than the bytes reported waiting and no more than are
                            // still wanted, so extra bytes stay in the port for later.
                            while (rcvlen > 0 && len > 0 && err == ErrorCode.Success) {
                                recvDataBuf.Add((byte)parent.ReadByte());
                                len--;
                                rcvlen--;
                                rcvTimer.SetExpireMs(TimeoutMs);
                            }
                        }
                        // Only fails when bytes are still missing and no byte arrived within the
                        // deadline.
                        if (len > 0 && rcvTimer.IsExpired) {
                            err = ErrorCode.ReplyTimeoutError;
                            break;
                        }
                    }
                    rcvTimer.Enabled = false;
                }
            }
            catch (Exception) {
                err = ErrorCode.ReplyTimeoutError;
            }
            return err;
        }

        protected ErrorCode ReceiveData(List<byte> recvDataBuf, uint len) {
            var err = ErrorCode.Success;
            int rcvlen = 0;
            try {
                using (var rcvTimer = new MmTimer()) {
                    const uint TimeoutMs = 100;
                    rcvTimer.SetExpireMs(TimeoutMs);

                    while (len > 0) {
                        // Unlike the static variant, this loop does not check whether the port is
                        // open, so a closed port ends the read through an exception or the
                        // timeout.
                        rcvlen = Parent.BytesToRead;
                        if (rcvlen > 0) {
                            rcvTimer.Enabled = false;
                            while (rcvlen > 0 && len > 0 && err == ErrorCode.Success) {
                                recvDataBuf.Add((byte)Parent.ReadByte());
                                len--;
                                rcvlen--;
                                if (err == ErrorCode.Success) {
                                    rcvTimer.SetExpireMs(TimeoutMs);
                                }
                            }
                        }
                        if (len > 0 && rcvTimer.IsExpired) {
                            err = ErrorCode.ReplyTimeoutError;
                            break;
                        }
                    }
                    rcvTimer.Enabled = false;
                }
            }
            catch (Exception) {
                err = ErrorCode.ReplyTimeoutError;
            }
            return err;
        }
        protected ErrorCode ReceiveMonitorData(List<byte> recvDataBuf, uint len) {
            var err = ErrorCode.Success;
            try {
                using (var rcvTimer = new MmTimer()) {
                    const uint TimeoutMs = 100;
                    rcvTimer.SetExpireMs(TimeoutMs);
                    // Reads into a fixed buffer of the expected length in blocks rather than one
                    // byte at a time.
                    var buf = new byte[len];
                    int i = 0;
                    int tmpLen = (int)len;
                    while (i < len) {
                        // Without a Parent nothing counts as available, so the loop waits until
                        // the deadline passes.
                        int rcvLen = Parent?.BytesToRead ?? 0;
                        if (0 < rcvLen) {
                            rcvTimer.Enabled = false;
                            // Min keeps each block inside the buffer; with len 8, a first block of
                            // 5 leaves tmpLen 3.
                            i += Parent.Read(buf, i, Math.Min(tmpLen, rcvLen));
                            tmpLen = (int)len - i;
                            if (err == ErrorCode.Success) {
                                rcvTimer.SetExpireMs(TimeoutMs);
                            }
                        }
                        if (i < len && rcvTimer.IsExpired) {
                            err = ErrorCode.ReplyTimeoutError;
                            break;
                        }
                    }
                    // The whole buffer is appended even after a timeout, so bytes that never
                    // arrived remain zero.
                    recvDataBuf.AddRange(buf);
                    rcvTimer.Enabled = false;
                }
            }
            catch (Exception) {
                err = ErrorCode.ReplyTimeoutError;
            }
            return err;
        }
        #endregion
    }
}
