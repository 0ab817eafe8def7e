/*
 * A serial port that finds Modbus RTU clients on one COM port, keeps those that answer in Clients,
 * and polls the active ones on a timer. Three background workers do the slow work. FindClient
 * probes every baud rate and station address, ReloadClient re-detects one client, and SendMessages
 * sends a frame set to each active, online client. Each worker reports through ReceiveProgress,
 * ReceiveCompleted and GetLog, which the owning ClientPorts subscribes to. The cyclic timer is
 * stopped while a search or send runs and is started again when it ends. Parent.ClientCount is
 * shared by all ports of one parent and limits how many new clients a search adds.
 */
using SELLEZO.Serial.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace SELLEZO.Serial.Modbus.Rtu
{
    /// <summary>
    /// シリアルポートのクラスです。
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class ClientPort : SerialPort
    {
        /// <summary>
        /// Compared against Parent.ClientCount, which counts new clients across every port of the
        /// parent, not only this one.
        /// </summary>
        internal const int maxClientCount = 32;

        /// <summary>
        /// ビジー状態かどうかを示します。
        /// </summary>
        private bool _isBusy = false;

        public bool IsBusy
        {
            get
            {
                // Reads and writes both take lockBusyObj, so callers on worker threads and the UI
                // thread see the last value written.
                lock (this.lockBusyObj)
                {
                    return this._isBusy;
                }
            }
            set
            {
                lock (this.lockBusyObj)
                {
                    this._isBusy = value;
                }
            }
        }

        #region プロパティ
        /// <summary>
        /// 親となるクライアントポート群を取得します。
        /// </summary>
        public ClientPorts Parent { get; private set; }

        /// <summary>
        /// 周期更新の間隔を取得または設定します。
        /// </summary>
        public double Interval
        {
            get
            {
                // The interval is in milliseconds and starts at 300.
                return this.cyclicTimer.Interval;
            }
            set
            {
                this.cyclicTimer.Interval = value;
            }
        }

        /// <summary>
        /// ポート番号を取得または設定します。
        /// </summary>
        [Browsable(true),
        Category("通信"),
        Description("開く通信ポートの番号です。"),
        DefaultValue(typeof(int), "4")]
        public uint PortNo
        {
            get
            {
                return this._portNo;
            }
            set
            {
                this._portNo = value;
                // Setting the number also rewrites PortName, so 12 becomes "COM12". SerialPort
                // rejects a name change while the port is open.
                this.PortName = string.Format("COM{0}", this.PortNo);
            }
        }

        /// <summary>
        /// アクティブなクライアントの一覧を取得します。
        /// </summary>
        public List<Client> CurrentClients
        {
            get
            {
                // Builds a new filtered list on each call, so changing the returned list does not
                // change Clients.
                return this.Clients.Where(i => i.IsActive).ToList();
            }
        }

        /// <summary>
        /// 検出されたクライアントの一覧を取得します。
        /// </summary>
        public List<Client> Clients { get; private set; } = new List<Client>();
        #endregion

        #region イベント
        /// <summary>
        /// ポートへの指令送信完了したときに発生するイベントです。
        /// </summary>
        internal event ReceiveHandler GetLog = null;

        /// <summary>
        /// 周期イベントにて、ポートへの指令送信完了したときに発生するイベントです。
        /// </summary>
        internal event ReceiveHandler GetCyclicLog = null;

        /// <summary>
        /// 受信完了したときに発生するイベントです。
        /// </summary>
        public event ReceiveHandler ReceiveCompleted = null;

        /// <summary>
        /// 受信中に発生するイベントです。
        /// </summary>
        internal event ReceiveHandler ReceiveProgress = null;
        #endregion

        #region バックグラウンドwork
        /// <summary>
        /// FindControlWorkerです。
        /// </summary>
        private BackgroundWorker FindControlWorker;

        /// <summary>
        /// ReloadControlWorkerです。
        /// </summary>
        private BackgroundWorker ReloadControlWorker;

        /// <summary>
        /// SendMessagesWorker です。
        /// </summary>
        private BackgroundWorker SendMessagesWorker;
        #endregion

        /// <summary>
        /// IDispose用の変数です。
        /// </summary>
        private bool _disposed = false;

        #region 通信状態管理
        /// <summary>
        /// ビジー状態制御用のロックオブジェクトです。
        /// </summary>
        private readonly object lockBusyObj = new Object();

        /// <summary>
        /// 周期的にクライアントとの通信を行います。
        /// </summary>
        private Timer cyclicTimer = new Timer { Interval = 300 };

        /// <summary>
        /// Set while a tick is polling. System.Timers.Timer raises Elapsed on pool threads, so a
        /// later tick can arrive while an earlier one is still sending; this flag makes such a tick
        /// do nothing.
        /// </summary>
        private bool duringCyclic;

        /// <summary>
        /// 周期更新中制御用のロックオブジェクトです。
        /// </summary>
        private readonly object lockTimerObj = new Object();

        /// <summary>
        /// ポート番号です。
        /// </summary>
        private uint _portNo = 4;
        #endregion

        #region メソッド
        /// <summary>
        /// ClientPort クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ClientPort(ClientPorts parent)
        {
            // The workers must exist before FindClient, ReloadClient or SendMessages can run them.
            InitializeComponent();

            this.Parent = parent;

            // Reads and writes that take longer than 1000 ms fail with a timeout.
            this.ReadTimeout = 1000;
            this.WriteTimeout = 1000;

            // Only subscribes to the timer; polling starts when EnableCyclicTimer(true) is called.
            this.cyclicTimer.Elapsed += CyclicTimer_Tick;
        }

        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // Set first: ClosePort closes through here again. Close() also comes here and the
                // port may be opened again, so the timer is stopped, which releases its thread-pool
                // timer, and not disposed. The finalizer path touches no managed object.
                this._disposed = true;
                if (disposing)
                {
                    this.ClosePort();
                    this.cyclicTimer?.Stop();
                }

                base.Dispose(disposing);
            }
        }

        [Browsable(false)]
        public string DeviceName { get; set; }

        /// <summary>
        /// ポートを開きます。
        /// </summary>
        public bool OpenPort(int baudRate)
        {
            // If the port is already open, the requested rate is ignored and true is returned with
            // the current rate still in force.
            if (!this.IsOpen)
            {
                if (this.BaudRate != baudRate)
                {
                    this.BaudRate = baudRate;
                }

                try
                {
                    // On success the flag is reset, so a later Close goes through Dispose and
                    // base.Dispose again.
                    this.Open();
                    // Close runs Dispose(true), which marks the port disposed; a reopened port is
                    // live again, so its next Close must reach base.Dispose.
                    this._disposed = false;
                }
                catch
                {
                    // A failed open, for example a port held elsewhere, returns false instead of
                    // throwing.
                    return (false);
                }
            }

            return (this.IsOpen);
        }

        /// <summary>
        /// ポートを閉じます。
        /// </summary>
        public void ClosePort()
        {
            if (this.IsOpen)
            {
                // Pending bytes in both directions are thrown away before closing.
                this.DiscardOutBuffer();
                this.DiscardInBuffer();
                this.Close();
            }

            // The client list is emptied on every call. This includes the call Dispose makes when
            // Close runs, so closing a port forgets its clients.
            Clients?.Clear();
        }
        #endregion

        #region 周期更新
        private void CyclicTimer_Tick(object sender, ElapsedEventArgs e)
        {
            if (!duringCyclic)
            {
                // Polls only when at least one client is active.
                if ((CurrentClients?.Count ?? -1) > 0)
                {
                    duringCyclic = true;
                    // Takes a snapshot so clients that become active or inactive during the poll
                    // don't alter the loop. The flag is cleared even when the poll throws.
                    try
                    {
                        foreach (var c in new List<Client>(CurrentClients))
                        {
                            if (c?.IsOffline != true)
                            {
                                c?.SendCyclicMessage();
                            }
                        }
                    }
                    finally
                    {
                        duringCyclic = false;
                    }
                }
            }
        }

        /// <summary>
        /// 周期更新の有効/無効を切り替えます。
        /// </summary>
        /// <param name="enabled">有効にするならtrue</param>
        public void EnableCyclicTimer(bool enabled)
        {
            // The lock keeps start and stop requests from the workers and the completion handlers
            // from interleaving. Any exception from Start or Stop is swallowed so the caller
            // carries on.
            lock (this.lockTimerObj)
            {
                try
                {
                    if (enabled)
                    {
                        if (this.cyclicTimer?.Enabled != true)
                        {
                            this.cyclicTimer?.Start();
                        }
                    }
                    else if (this.cyclicTimer?.Enabled ?? false)
                    {
                        this.cyclicTimer?.Stop();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region 通信
        public void FindClient(FindClientParameter param)
        {
            // BackgroundWorker throws InvalidOperationException if a search is already running on
            // this port.
            this.FindControlWorker.RunWorkerAsync(param);
        }

        public void ReloadClient(Client client)
        {
            // This also throws InvalidOperationException if a reload is still running.
            this.ReloadControlWorker.RunWorkerAsync(client);
        }

        /// <summary>
        /// アクティブなクライアント全てにメッセージを送信します。
        /// </summary>
        /// <param name="messages">送信メッセージ フレーム</param>
        /// <returns>成功:true 失敗:false</returns>
        public bool SendMessages(MessageFrames messages)
        {
            // Only one background send runs at a time; a call made while busy returns false.
            if (!this.SendMessagesWorker.IsBusy)
            {
                this.SendMessagesWorker.RunWorkerAsync(messages);
                return true;
            }
            return false;
        }

        /// <summary>
        /// クライアントをアクティブ化するか指定します。
        /// </summary>
        /// <param name="activate">活性化するならtrue</param>
        public void ActivateControllers(bool activate)
        {
            // Applies to every detected client of this port, whether it is online or offline.
            foreach (var client in this.Clients)
            {
                client.IsActive = activate;
            }
        }

        /// <summary>
        /// Probes one station with a Diagnostics frame. If the station answers, it reads a fixed
        /// set of register ranges and raises GetLog, then updates the model name and, unless the
        /// communication type is None, the log info. It returns the code of the last step reached,
        /// so any failure stops the later steps.
        /// </summary>
        private ErrorCode FindController(EacClient client, DoWorkEventArgs e, ReceiveEventArgs args)
        {
            ErrorCode errCode = ErrorCode.ReplyTimeoutError;

            // 存在確認
            MessageFrame request = MessageFrame.New(FunctionCode.Diagnostics);
            request.SetQueryInformation(new List<byte> { 0x12, 0x34 });
            request.SetQueryMessage(client.StationAddress);
            // .Result blocks the worker thread until the exchange ends.
            errCode = client.DeliverMessage(request).Result;
            // One progress event is raised per probe, whether or not the station answered. The
            // parent counts these events against its expected total.
            this.ReceiveProgress?.Invoke(this, args);

            // 代表データ読出しとログ情報取得
            if (errCode == ErrorCode.Success)
            {
                MessageFrame logReadRequest;

                // 代表データ読出しとログ情報取得
                logReadRequest = MessageFrame.New(FunctionCode.ReadMultipleRegisters);
                logReadRequest.SetQueryInformation(0x0000, 0x0200);
                logReadRequest.SetQueryInformation(0x0380, 0x0074);
                logReadRequest.SetQueryInformation(0x0410, 0x0030);
                logReadRequest.SetQueryInformation(0x900C, 0x0054);
                logReadRequest.SetQueryInformation(0x91E0, 0x0010);
                logReadRequest.SetQueryInformation(0x9200, 0x0040);
                logReadRequest.SetQueryMessage(client.StationAddress);
                // The frame is added to the message list and logged even when this read fails.
                errCode = client.DeliverMessage(logReadRequest).Result;
                args.MessageList.Add(logReadRequest);

                // 検出通信ログ
                args.ErrorCode = errCode;
                this.GetLog?.Invoke(this, args);
            }

            // 取得成功
            if (errCode == ErrorCode.Success)
            {
                client.StationAddress = client.StationAddress;
                client.UpdateModelName();

                if (!client.CommunicationType.Equals(EacClient.CommunicationTypes.None))
                {
                    // The DoWorkEventArgs are passed on, so UpdateLogInfo may set e.Cancel, which
                    // the search loop checks.
                    errCode = client.UpdateLogInfo(e);
                }

                // The probe frame is recorded only after the whole sequence succeeded, and after
                // the register-read frame.
                args.MessageList.Add(request);
            }

            return errCode;
        }
        #endregion

        #region ReloadControlWorker (バックグラウンド処理)
        /// <summary>
        /// 検出処理をバックグラウンドで行います。(クライアント)
        /// </summary>
        /// <param name="sender">イベントの発行元オブジェクト</param>
        /// <param name="e">イベント データを格納している BackgroundWorker オブジェクトです。</param>
        private void ReloadControlWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                EacClient client = e.Argument as EacClient;
                // The progress total is 1 for a single reload. The result is set before any work,
                // so the catch below always finds it.
                ReceiveEventArgs args = new ReceiveEventArgs(ErrorCode.ReplyTimeoutError, 1, 0);
                e.Result = args;
                ErrorCode errCode = ErrorCode.ReplyTimeoutError;

                // If the port won't open, the result keeps ReplyTimeoutError.
                if (this.OpenPort(client.BaudRate))
                {
                    // Cached register and coil data are reset before the client is detected again.
                    client.Register = new Register();
                    client.Coils = new Coils();

                    // デバイス検索
                    errCode = FindController(client, e, args);

                    if (errCode == ErrorCode.Success)
                    {
                        // Only a successful reload brings the client back online and active. A
                        // failed one leaves both flags as they were.
                        client.IsOffline = false;
                        client.IsActive = true;
                    }

                    args.Value++;
                    args.ErrorCode = errCode;
                }
            }
            catch (Exception)
            {
                // A failure is reported as an I/O error, not as a unit that did not answer.
                ((ReceiveEventArgs)e.Result).ErrorCode = ErrorCode.IoError;
            }
        }

        /// <summary>
        /// 検出処理完了時のイベントです。(バックグラウンド処理より呼び出されます)
        /// </summary>
        /// <param name="sender">イベントの発行元オブジェクト</param>
        /// <param name="e">完了時引数を格納しているオブジェクト</param>
        private void ReloadControlWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker runs this on the context that started the worker when one exists,
            // such as the UI thread.
            ReceiveEventArgs args = e.Result as ReceiveEventArgs;

            if (e.Cancelled)
            {
                // Cancel overrides whatever code the worker left.
                args.ErrorCode = ErrorCode.Canceled;
            }

            if (args.ErrorCode == ErrorCode.Success)
            {
                // Polling resumes only after a successful reload.
                EnableCyclicTimer(true);
            }

            // Listeners receive the same args object through ReceiveCompleted and then GetLog.
            this.ReceiveCompleted?.Invoke(this, args);
            this.GetLog?.Invoke(this, args);
        }
        #endregion

        #region コンポーネント設計　
        /// <summary>
        /// コンポーネントの初期化時に必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            // FindControlWorker
            // 
            this.FindControlWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            this.FindControlWorker.DoWork += new DoWorkEventHandler(this.FindControlWorker_DoWork);
            this.FindControlWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FindControlWorker_RunWorkerCompleted);

            // 
            // ReloadControlWorker
            // 
            this.ReloadControlWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            this.ReloadControlWorker.DoWork += new DoWorkEventHandler(this.ReloadControlWorker_DoWork);
            this.ReloadControlWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ReloadControlWorker_RunWorkerCompleted);

            //
            // SendMessagesWorker
            //
            this.SendMessagesWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            this.SendMessagesWorker.DoWork += new DoWorkEventHandler(this.SendMessagesWorker_DoWork);
            this.SendMessagesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SendMessagesWorker_RunWorkerCompleted);
        }
        #endregion

        #region ワーカープロセス
        /// <summary>
        /// The worker always sets e.Result before finishing, so args is present here.
        /// </summary>
        private void SendMessagesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ReceiveEventArgs args = e.Result as ReceiveEventArgs;

            if (e.Cancelled)
            {
                args.ErrorCode = ErrorCode.Canceled;
            }

            // The result goes back to the frame set that was sent, through its own completion
            // call.
            args.MessageList.OnReceiveCompleted(this, args);
        }

        /// <summary>
        /// アクティブなクライアントへの指令送信をバックグラウンドで行います。
        /// </summary>
        /// <param name="sender">イベントの発行元オブジェクト</param>
        /// <param name="e">イベント データを格納している BackgroundWorker オブジェクトです。</param>
        private void SendMessagesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            MessageFrames messages = e.Argument as MessageFrames;
            // The total counts every detected client, but Value grows once per active, online
            // client served. With 3 clients, 2 of them served, and 4 frames, Max is 12 and Value
            // ends at 2.
            ReceiveEventArgs args = new ReceiveEventArgs(ErrorCode.ReplyTimeoutError, Clients.Count * messages.Count, 0);
            // Polling is paused so cyclic frames don't share the line with this send.
            EnableCyclicTimer(false);

            foreach (Client client in CurrentClients)
            {
                if (!client.IsOffline)
                {
                    Task<ErrorCode> task;
                    foreach (MessageFrame message in messages)
                    {
                        // Frames that need an ID, or that already target this client, are
                        // re-addressed to this client. The same frame objects are reused for each
                        // client, so after the loop they hold the last client's address.
                        if (message.NeedAddId || message.StationAddress == client.StationAddress)
                        {
                            message.SetQueryMessage(client.StationAddress);
                        }
                    }

                    task = client.DeliverMessage(messages);
                    // Blocks the worker until this client's exchange ends; only the last client's
                    // code is kept. A delivery that throws is reported as an I/O error.
                    try
                    {
                        args.ErrorCode = task.Result;
                    }
                    catch (AggregateException)
                    {
                        args.ErrorCode = ErrorCode.IoError;
                    }
                    // The same frames are appended once per client served.
                    args.MessageList.AddRange(messages);
                    messages.OnReceiveProgress(this, args);
                    this.GetLog?.Invoke(this, args);
                    args.Value++;
                }
            }

            // Polling is started again even if it was off before the send.
            EnableCyclicTimer(true);
            // The accumulated list is replaced by the sent frame set, so completion sees each
            // frame once.
            args.MessageList = messages;
            e.Result = args;
        }

        /// <summary>
        /// 検出処理が完了したら発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FindControlWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var args = e.Result as ReceiveEventArgs;

            if (e.Cancelled)
            {
                args.ErrorCode = ErrorCode.Canceled;
            }

            // Polling restarts whenever any client was found, even if the last probe failed.
            if (Clients.Count > 0)
            {
                EnableCyclicTimer(true);
            }

            this.ReceiveCompleted?.Invoke(this, args);
            this.GetLog?.Invoke(this, args);
        }

        /// <summary>
        /// デバイスのFindController処理をバックグラウンドで行います。(クライアント)
        /// </summary>
        /// <param name="sender">イベントの発行元オブジェクト</param>
        /// <param name="e">イベント データを格納している BackgroundWorker オブジェクトです。</param>
        private void FindControlWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                FindClientParameter param = e.Argument as FindClientParameter;
                ErrorCode errCode = ErrorCode.ReplyTimeoutError;
                // Polling stops before the client list is cleared and the port closed.
                EnableCyclicTimer(false);
                this.ClosePort();

                // Each rate-and-address pair is one step. For example, 6 rates and 3 addresses
                // give a total of 18.
                ReceiveEventArgs args = new ReceiveEventArgs(errCode, param.BaudRateList.Count * param.IdList.Count, 0);
                e.Result = args;
                foreach (var baudrate in param.BaudRateList)
                {
                    // e.Cancel is set only through the DoWorkEventArgs passed to FindController,
                    // not by CancelAsync.
                    if (e.Cancel)
                    {
                        break;
                    }

                    if (this.OpenPort(baudrate))
                    {
                        foreach (uint id in param.IdList)
                        {
                            EacClient client = null;
                            // A client found at an earlier rate with this address is reused.
                            // alreadyFind then stays true, so the client is neither counted again
                            // nor disposed on failure.
                            List<Client> availableClients = Clients.Where(i => id == i.StationAddress).ToList();
                            bool alreadyFind = true;
                            if (availableClients.Count > 0)
                            {
                                client = availableClients[0] as EacClient;
                            }

                            if (client == null)
                            {
                                // The new client takes the port's current rate. If the port was
                                // already open, that rate can differ from the loop's rate.
                                client = new EacClient(this) { StationAddress = id, BaudRate = this.BaudRate };
                                // The client's log events are forwarded to this port's own GetLog
                                // and GetCyclicLog.
                                client.GetCyclicLog += OnGetCyclicLog;
                                client.GetLog += OnGetLog;

                                alreadyFind = false;
                            }

                            if (e.Cancel)
                            {
                                break;
                            }

                            // At the shared limit, the remaining progress events are raised so the
                            // total still completes. For example, with Value 5 and Max 18 there
                            // are 13 more events, and then this rate's loop ends. Later rates find
                            // Value already at Max and raise none.
                            if (maxClientCount <= this.Parent.ClientCount)
                            {
                                int prev = args.Value;
                                args.Value = args.Max;
                                for (int i = prev; i < args.Max; i++)
                                {
                                    this.ReceiveProgress?.Invoke(this, args);
                                }
                                break;
                            }

                            // デバイス検索
                            errCode = FindController(client, e, args);

                            if (errCode == ErrorCode.Success)
                            {
                                if (!alreadyFind)
                                {
                                    // The shared count and this port's list grow only for a client
                                    // that is new in this search.
                                    Parent.ClientCount++;
                                    Clients.Add(client);
                                }
                            }
                            else
                            {
                                if (!alreadyFind)
                                {
                                    // A newly created client that didn't answer is disposed and
                                    // never added.
                                    client.Dispose();
                                }
                            }
                            args.Value++;
                        }

                        // With no clients, the port is closed so the next rate can reopen at its
                        // own baud. Once clients exist, the port stays open.
                        if ((this.Clients?.Count ?? 0) == 0)
                        {
                            this.ClosePort();
                        }
                    }
                    else
                    {
                        // If the port won't open, this rate's progress events are raised, one per
                        // address, so the parent's event count still reaches its total.
                        args.Value += param.IdList.Count;
                        //無限ループ防止
                        for (int i = 0; i < param.IdList.Count; i++)
                        {
                            this.ReceiveProgress?.Invoke(this, args);
                        }
                    }
                }

                // The final code is that of the last address probed. If the first address answered
                // but the last timed out, the result is ReplyTimeoutError while Clients still
                // holds the found client.
                args.ErrorCode = errCode;
            }
            catch (Exception)
            {
                // A search that fails is reported as an I/O error, not as a normal finish.
                var args = e.Result as ReceiveEventArgs ?? new ReceiveEventArgs(ErrorCode.IoError);
                args.ErrorCode = ErrorCode.IoError;
                e.Result = args;
            }
        }
        #endregion

        #region 通信ログ用のイベント(ClientsからClientPortsに)
        private void OnGetLog(object sender, ReceiveEventArgs e)
        {
            // The sender is the client that raised the event, not this port.
            this.GetLog?.Invoke(sender, e);
        }

        private void OnGetCyclicLog(object sender, ReceiveEventArgs e)
        {
            GetCyclicLog?.Invoke(sender, e);
        }
        #endregion
    }

    #region 補助クラス
    /// <summary>
    /// 応答を確認するための情報クラス
    /// </summary>
    public class FindClientParameter
    {
        /// <summary>
        /// ステーション番号リストを取得
        /// </summary>
        public List<uint> IdList { get; }

        /// <summary>
        /// ボーレートリストを取得
        /// </summary>
        public List<int> BaudRateList { get; }

        /// <summary>
        /// Client情報を初期化
        /// </summary>
        /// <param name="id">ステーション番号</param>
        /// <param name="baudRate">ボーレート</param>
        public FindClientParameter(uint id, int baudRate)
        {
            // Wraps one address and one rate so the search does a single probe.
            IdList = new List<uint> { id };
            BaudRateList = new List<int> { baudRate };
        }

        /// <summary>
        /// Client情報を初期化
        /// </summary>
        /// <param name="idList">ステーション番号リスト</param>
        /// <param name="baudRateList">ボーレートリスト</param>
        public FindClientParameter(List<uint> idList, List<int> baudRateList)
        {
            // The caller's lists are stored by reference, not copied.
            IdList = idList;
            BaudRateList = baudRateList;
        }
    }
    #endregion
}
