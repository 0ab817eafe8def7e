/*
 * A designer component that owns the set of ClientPorts on the computer's COM ports and gathers
 * the results of searching them. GetAvailablePorts builds one ClientPort for each Plug and Play
 * device whose name contains "(COM" and wires it to this object's handlers. GetAvailableClients
 * then starts a search on each port in parallel. Progress events are counted against ports ×
 * addresses × rates, and completions are counted per port, so GetAvailableReceiveCompleted fires
 * once, after every port has reported. Ports with clients are kept in SerialPorts and switched to
 * forwarding results to message frames; the rest are closed and disposed. Log events go to LogForm
 * along with the first active client.
 */
using SELLEZO.Serial.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace SELLEZO.Serial.Modbus.Rtu
{
    /// <summary>
    /// Lets a property grid expand this component's properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ClientPorts : Component
    {
        #region プロパティ
        /// <summary>
        /// パリティチェックスキームを取得または設定します。
        /// </summary>
        [Browsable(true),
        Category("通信"),
        Description("各受信バイトのパリティチェックと各転送バイトの設定のためのスキームです。"),
        DefaultValue(Parity.None),
        Localizable(false)
        ]
        public Parity Prity { get; set; }

        /// <summary>
        /// ログ表示用フォームを取得または設定します。
        /// </summary>
        [Browsable(true),
        Category("通信"),
        Description("ログデータ表示用のフォームです。"),
        Localizable(false)
        ]
        public ILogForm LogForm { get; set; }

        /// <summary>
        /// アクティブデバイスを取得します。
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Client ActiveClients
        {
            get
            {
                // Returns the first active client in port order and then client order, or null if
                // there is none.
                if ((this.SerialPorts?.Count ?? -1) > 0)
                {
                    foreach (var p in this.SerialPorts)
                    {
                        foreach (var c in p.Clients)
                        {
                            if (c.IsActive)
                            {
                                return c;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 現在のクライアント数を取得または設定します。
        /// </summary>
        public int ClientCount { get; set; }

        /// <summary>
        /// ステーション番号リストを取得または設定します。
        /// </summary>
        [Browsable(true),
        Category("通信"),
        Description("通信相手となり得るID一覧です。"),
        DefaultValue(typeof(uint), "1"),
        Localizable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<uint> StationAddressList { get; set; } = new List<uint>();

        /// <summary>
        /// ボーレートリストを取得または設定します。
        /// </summary>
        [Browsable(true),
        Category("通信"),
        Description("通信相手との通信に使用し得るボーレート一覧です。"),
        DefaultValue(typeof(int), "9600, 19200, 38400, 57600, 115200, 230400"),
        Localizable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<int> ClientsBaudRateList { get; set; } = new List<int>();

        /// <summary>
        /// 転送または受信されたバイト毎のデータビット数を取得または設定します。
        /// </summary>
        [Browsable(true),
        Category("通信"),
        Description("転送または受信されたバイト毎のデータビット数です。"),
        DefaultValue(typeof(int), "8"),
        Localizable(false)]
        public int DataBits { get; set; } = 8;

        /// <summary>
        /// 終了ビットを取得または設定します。
        /// </summary>
        [Browsable(true),
        Category("通信"),
        Description("転送または受信されたバイト毎のストップビット数です。"),
        DefaultValue(typeof(StopBits), "One"),
        Localizable(false)]
        public StopBits StopBits { get; set; } = StopBits.One;
        #endregion

        /// <summary>
        /// シリアルポートの配列
        /// </summary>
        public List<ClientPort> SerialPorts = new List<ClientPort>();

        /// <summary>
        /// 全体受信状態通知用のイベントです。
        /// 受信中に発生します。
        /// </summary>
        public event ReceiveHandler GetAvailableReceiveProgress;

        /// <summary>
        /// 全体受信状態通知用のイベントです。
        /// 受信完了時に発生します。
        /// </summary>
        public event ReceiveHandler GetAvailableReceiveCompleted;

        #region メソッド
        /// <summary>
        /// クライアントポート クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ClientPorts()
        {
        }

        /// <summary>
        /// Adding the component to the container ties it to that container's Dispose.
        /// </summary>
        public ClientPorts(IContainer container)
            : this()
        {
            // Disposed with its container, which closes the ports.
            container.Add(this);
        }

        /// <summary>
        /// 指定されたクライアントのアクティブ状態を設定します。
        /// </summary>
        /// <param name="data">PortNo/StationAdderss情報</param>
        /// <param name="activate">アクティブ状態</param>
        /// <returns>対象Client</returns>
        public Client ActivateController(ClientData data, bool activate = true)
        {
            // Only the first port with the given number and the first client on it with the given
            // address are used. Null means either one was not found.
            var target = this.SerialPorts.Where(i => data.Port.PortNo == i.PortNo).ToList();

            if (target.Count > 0)
            {
                var clients = target[0].Clients.Where(i => data.StationAddress == i.StationAddress).ToList();
                if (clients.Count > 0)
                {
                    clients[0].IsActive = activate;
                    return clients[0];
                }
            }

            return null;
        }

        /// <summary>
        /// 基底クラスの実装をオーバーライドして、
        /// マネージ リソースを破棄します。また、必要に応じてアンマネージ リソースを破
        /// 棄します。
        /// </summary>
        /// <param name="disposing">
        /// マネージ リソースを破棄する場合は true を設定し、アンマネージ リソースだけを破棄する場合は
        /// false を設定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Every port is closed and disposed before the base class releases the component.
                this.ClosePorts();
                base.Dispose(disposing);
                _disposed = true;
            }
        }

        /// <summary>
        /// クライアントをアクティブ化するか指定します。
        /// </summary>
        /// <param name="activate">活性化するならtrue</param>
        public void ActivateControllers(bool activate = true)
        {
            foreach (var port in this.SerialPorts)
            {
                port.ActivateControllers(activate);
            }
        }

        /// <summary>
        /// ポートを閉じて、開放する。
        /// </summary>
        public void ClosePorts()
        {
            // Passes the live list, so SerialPorts is empty afterwards.
            this.ClosePorts(this.SerialPorts);
        }

        public void ClosePorts(List<ClientPort> ports)
        {
            foreach (ClientPort port in ports)
            {
                this.ClosePort(port);
            }

            // The caller's list is emptied, not only the ports it held.
            ports.Clear();
        }

        /// <summary>
        /// ポートを閉じて、開放する。
        /// </summary>
        /// <param name="port">対象</param>
        private void ClosePort(ClientPort port)
        {
            port.ClosePort();
            // Dispose reaches ClosePort again, which then only clears the already emptied client
            // list.
            port.Dispose();
        }

        /// <summary>
        /// 現状の設定する通信設定と上位の送信権限の取得を試みます。
        /// </summary>
        public void GetAvailableClients()
        {
            // Each call enumerates the devices again and builds new ClientPort objects with the
            // configured address and rate lists.
            GetAvailableClients(GetAvailablePorts());
        }

        public void GetAvailableClients(List<ClientPort> ports)
        {
            GetAvailableClients(ports, StationAddressList, ClientsBaudRateList);
        }

        public void GetAvailableClients(Client client)
        {
            if (client != null)
            {
                // The search first closes the port and clears its whole client list, so only the
                // given address can be found again on that port.
                GetAvailableClients(new List<ClientPort> { client.Parent }, new List<uint> { client.StationAddress }, new List<int> { client.BaudRate });
            }
        }

        public void GetAvailableClients(List<ClientPort> ports, List<uint> addressList, List<int> baudrateList)
        {
            if (ports.Count > 0)
            {
                // This is the number of progress events expected: 2 ports × 3 addresses × 6 rates
                // gives 36. Each port normally raises one event per address per rate.
                this.waitCount = ports.Count * addressList.Count * baudrateList.Count;
                this.findPortCount = ports.Count;
                progressCount = 0;
                completedCount = 0;
                // The Max and Value given here are placeholders that the progress handler
                // overwrites.
                this.getAvailableArgs = new ReceiveEventArgs(ErrorCode.ReplyTimeoutError, 1, 1);

                // Ports from an earlier search are disposed before the new ones start, except a
                // port that is searched again.
                ClosePorts(this.SerialPorts.Except(ports).ToList());
                // SerialPorts is refilled by the completion handler as ports report clients, in
                // the order they finish.
                this.SerialPorts.Clear();
                // The shared count is reset, so the limit of 32 applies to this search alone.
                this.ClientCount = 0;
                foreach (var port in ports)
                {
                    // A port that left search mode after an earlier search reports to it again.
                    port.ReceiveCompleted -= ClientPort_ReceiveCompleted;
                    port.ReceiveProgress -= ClientPort_ReceiveProgress;
                    // Removing first and then adding keeps exactly one subscription even if the
                    // port was already wired; removing a handler that isn't subscribed does
                    // nothing.
                    port.ReceiveCompleted -= ReceiveCompletedGetAvailableClients;
                    port.ReceiveCompleted += ReceiveCompletedGetAvailableClients;
                    port.ReceiveProgress -= ReceiveProgressGetAvailableClients;
                    port.ReceiveProgress += ReceiveProgressGetAvailableClients;
                    // Each port runs on its own worker, so the ports are searched at the same
                    // time.
                    port.FindClient(new FindClientParameter(addressList, baudrateList));
                }
            }
            else
            {
                // With no ports, completion is reported at once with PortNotAvail and no progress
                // events.
                this.GetAvailableReceiveCompleted?.Invoke(this, new ReceiveEventArgs(ErrorCode.PortNotAvail, 1, 1));
            }
        }
        #endregion

        #region クライアントからクライアントポートへの転送用
        public void ClientPort_ReceiveCompleted(object sender, ReceiveEventArgs e)
        {
            // Hands a kept port's completion to the frames in the event, with this component as
            // the sender.
            e.MessageList.OnReceiveCompleted(this, e);
        }

        public void ClientPort_ReceiveProgress(object sender, ReceiveEventArgs e)
        {
            e.MessageList.OnReceiveProgress(this, e);
        }
        #endregion

        #region 通信ログ記録用
        /// <summary>
        /// 通信ログ受信処理
        /// </summary>
        /// <param name="sender">転送元</param>
        /// <param name="e">通信ログ</param>
        public void ReceiveLogData(object sender, ReceiveEventArgs e)
        {
            if (this.LogForm != null)
            {
                // The form is told the current first active client before each log entry.
                this.LogForm.Client = this.ActiveClients;
                this.LogForm.SetLogDatas(e);
            }
        }

        /// <summary>
        /// 周期更新通信ログ受信処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ReceiveCyclicLogData(object sender, ReceiveEventArgs e)
        {
            if (this.LogForm != null)
            {
                this.LogForm.Client = this.ActiveClients;
                this.LogForm.SetCyclicDatas(e);
            }
        }
        #endregion

        /// <summary>
        /// 通信ログを保持しているフォームを画面に表示します
        /// </summary>
        public void ShowLogForm()
        {
            LogForm?.ShowWindow();
        }

        #region 可用データ取得用編集
        /// <summary>
        /// アクセス可能なクライアント情報を取得するときのProgressイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ReceiveProgressGetAvailableClients(object sender, ReceiveEventArgs e)
        {
            // These handlers are raised from worker threads as well as the UI thread, so the
            // counters are changed under a lock.
            lock (this.lockSearchObj)
            {
                this.progressCount++;

                getAvailableArgs.Max = this.waitCount;
                getAvailableArgs.Value = this.progressCount;
            }

            // Listeners share one args object and receive it outside the lock.
            GetAvailableReceiveProgress?.Invoke(this, getAvailableArgs);
        }

        /// <summary>
        /// アクセス可能なクライアント情報を取得するときのCompletedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ReceiveCompletedGetAvailableClients(object sender, ReceiveEventArgs e)
        {
            // Ports finish on their own worker threads, so the count and lists change under a lock;
            // the handlers are called outside it.
            bool finished;
            lock (this.lockSearchObj)
            {
                this.completedCount++;
                ClientPort port = (ClientPort)sender;
                // Only a port with at least one detected client is kept. Its handlers are switched
                // from search counting to message forwarding.
                if ((port?.Clients.Count ?? 0) > 0)
                {
                    port.ReceiveCompleted -= ReceiveCompletedGetAvailableClients;
                    port.ReceiveProgress -= ReceiveProgressGetAvailableClients;
                    port.ReceiveCompleted += ClientPort_ReceiveCompleted;
                    port.ReceiveProgress += ClientPort_ReceiveProgress;
                    SerialPorts.Add(port);
                    // The logged frames from every successful port are gathered into one list.
                    getAvailableArgs.MessageList.AddRange(e.MessageList);
                }
                else if (port != null)
                {
                    // A port where no client answered is closed and released.
                    this.ClosePort(port);
                }

                getAvailableArgs.ErrorCode = e.ErrorCode;
                if (e.ErrorCode != ErrorCode.Canceled)
                {
                    // Unless this port was canceled, the code reflects all ports so far. If COM3
                    // found a client and COM4, finishing later, found none, the result is still
                    // Success.
                    getAvailableArgs.ErrorCode = 0 < SerialPorts.Count ? ErrorCode.Success : ErrorCode.PortNotAvail;
                }

                // The overall event fires only when the last port to start has reported.
                finished = this.findPortCount == this.completedCount;
            }

            //全ポートの検索が完了したときのみ、Allイベントを実行
            if (finished)
            {
                GetAvailableReceiveCompleted?.Invoke(this, getAvailableArgs);
            }
        }

        /// <summary>
        /// IDispose用の変数です。
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// 検索対象のポート数です。
        /// </summary>
        private int findPortCount;

        /// <summary>
        /// 検索で待機する応答の総数です。
        /// </summary>
        private int waitCount;

        /// <summary>
        /// 受信中イベントの発生回数です。
        /// </summary>
        private int progressCount;

        /// <summary>
        /// 検索が完了したポート数です。
        /// </summary>
        private int completedCount;

        /// <summary>
        /// 全体受信状態通知用の引数です。
        /// </summary>
        private ReceiveEventArgs getAvailableArgs;

        /// <summary>
        /// 検索の集計制御用のロックオブジェクトです。
        /// </summary>
        private readonly object lockSearchObj = new object();
        #endregion

        /// <summary>
        /// 現在利用できるCOMポートを取得する
        /// </summary>
        /// <returns>ClientPortオブジェクト配列</returns>
        public List<ClientPort> GetAvailablePorts()
        {
            var ports = new List<ClientPort>();
            //COMポートを取得する
            var pnpEntity = new ManagementClass("Win32_PnPEntity");
            // Every Plug and Play device is enumerated through WMI, not only serial ones.
            foreach (ManagementObject device in pnpEntity.GetInstances())
            {
                //デバイスの名前を取得
                string name = (string)device.GetPropertyValue("Name");
                if (name == null)
                {
                    continue;
                }

                int start = name.IndexOf("(COM");
                if (start < 0)
                {
                    // Devices whose name has no "(COM" are skipped.
                    continue;
                }

                uint portNo = GetPortNoFromDeviceName(name);
                // Parity, data bits and stop bits come from this component's settings, with parity
                // taken from Prity.
                var port = new ClientPort(this) { PortNo = portNo, DeviceName = name, Parity = Prity, DataBits = DataBits, StopBits = StopBits };
                port.ReceiveCompleted += ReceiveCompletedGetAvailableClients;
                port.ReceiveProgress += ReceiveProgressGetAvailableClients;
                port.GetLog += ReceiveLogData;
                port.GetCyclicLog += ReceiveCyclicLogData;
                ports.Add(port);
            }

            // The uint subtraction wraps but casts back to the signed difference; 3 - 10 wraps to
            // 4294967289, and the cast gives -7, so COM3 sorts before COM10.
            ports.Sort((a, b) => (int)(a.PortNo - b.PortNo));
            return ports;
        }

        /// <summary>
        /// デバイス名からポート番号を取得
        /// </summary>
        /// <param name="devicename">デバイス名</param>
        /// <returns>ポート番号(取得できない時は0を返す)</returns>
        private uint GetPortNoFromDeviceName(string devicename)
        {
            uint portNo = 0;

            // Matches "(COM" followed by one to three digits not starting with 0, then ")". A name
            // ending in "(COM12)" gives 12.
            var rxp = new Regex(".*\\(COM([1-9][0-9]?[0-9]?)\\)");
            var col = rxp.Matches(devicename);

            if (col.Count == 1)
            {
                // The captured group has at most three digits, so the value lies between 1 and
                // 999. A name that doesn't match leaves the result at 0.
                portNo = uint.Parse(col[0].Groups[1].Value);
            }

            return portNo;
        }
    }
}
