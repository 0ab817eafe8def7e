/*
 * Wraps the Windows multimedia timer (winmm timeSetEvent) as a designer component that calls the
 * Tick delegate after Interval milliseconds, either once or periodically depending on
 * TimePeriodic. Only a change of Enabled starts or stops the native timer: the setter calls
 * UpdateTimerEvent, which either raises the timer resolution with timeBeginPeriod and registers
 * TimerProc through the teHandler field, or kills the event and ends the period. TimerProc runs on
 * the timer's callback thread, sets IsExpired and invokes Tick inside a kernel32 critical section.
 * SetExpireMs builds a countdown on top of this by hooking Expire into Tick, and Expire stops the
 * timer after the first tick.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SELLEZO.Forms
{
    //**********************************************
    //*　マルチメディアタイマクラス(MmTimer)
    //*　Ver 1.0.0
    //*　作成日 2009年 2月 19日(記述は2023/08/24変更分)
    //*　ツールボックスアイコンからドラッグ＆ドロップするとプロパティ画面に表示される項目はそのまま
    //**********************************************
    /// <summary>
    /// マルチメディアタイマ
    /// 満了した時に何かをするすると遅くなるので、注意してください。
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.Timer))]
    public class MmTimer : Component, System.ComponentModel.ISupportInitialize, System.IDisposable
    {
        /// <summary>
        /// Tick is a public delegate field rather than an event, so any holder can assign, combine
        /// or clear it. SetExpireMs and Expire add and remove their own handler on it, and
        /// assigning it with = drops Expire along with every other handler.
        /// </summary>
        public delegate void OnTimerDelegate();
        public OnTimerDelegate Tick;

        /// <summary>
        /// Passed by ref to the kernel32 critical-section functions in UnsafeNativeMethods; the
        /// component keeps one instance in the criticalSection field.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CRITICAL_SECTION
        {
            readonly IntPtr DebugInfo;
            public Int64 LockCount;
            public Int64 RecursionCount;
            public UInt32 OwningThread;
            public UInt32 LockSemaphore;
            public Int32 Reserved;
        }

        #region 定数
        //タイマエラーの基準値
        private const int TIMERR_BASE = 96;
        //タイマ正常
        private const int TIMERR_NOERROR = 0;
        //ハードウエアで設定できない
        private const int TIMERR_NOCANDO = 97;
        //構造体エラー
        private const int TIMERR_STRUCT = 129;
        //ワンショット
        private const uint TIME_ONESHOT = 0u;
        //周期タイマ
        private const uint TIME_PERIODIC = 1u;
        //コールバック関数呼び出し
        private const uint TIME_CALLBACK_FUNCTION = 0u;
        //イベントのセット
        private const uint TIME_CALLBACK_EVENT_SET = 16u;
        //イベントのパルス
        private const uint TIME_CALLBACK_EVENT_PULSE = 32u;
        #endregion

        /// <summary>
        /// Initialized once with the timer and deleted at Dispose; used in TimerProc, around the
        /// Tick invocation.
        /// </summary>
        private CRITICAL_SECTION criticalSection;
        #region フィールド
        //タイマーID
        uint timerID = 0;
        //イベントを作る
        TimerEventHandler teHandler;
        //イベント生成可不可
        bool _enabled;
        #endregion

        #region プロパティ

        /// <summary>
        /// Resolution goes both to timeBeginPeriod/timeEndPeriod and to timeSetEvent, so change it
        /// only while Enabled is false; otherwise timeEndPeriod is called with a different value
        /// than the one the period was begun with.
        /// </summary>
        [Description("タイマの精度[ms]です。")]
        [Category("表示")]
        public uint Resolution { get; set; }

        /// <summary>
        /// Interval is read only when Enabled changes to true, so a new value takes effect only
        /// after Enabled is switched off and on again; zero keeps UpdateTimerEvent from starting
        /// the timer at all.
        /// </summary>
        [Description("ミリ秒でのOnTimerイベントが発生する頻度です。")]
        [Category("表示")]
        public uint Interval { get; set; }

        /// <summary>
        /// Passed unchanged as the timeSetEvent event type. The default 0 fires Tick once per
        /// enable, and 1 repeats it every Interval ms.
        /// </summary>
        [Description("ワンショット(0: TIME_ONESHOT), 周期タイマ(1: TIME_PERIODIC)を選択します。")]
        [Category("表示")]
        public uint TimePeriodic { get; set; }

        [Description("OnTimerイベントの生成を有効にします。")]
        [Category("表示")]
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Only a real change runs UpdateTimerEvent, so assigning false in the constructor,
                // while _enabled is already false, starts or stops nothing.
                if (_enabled != value)
                {
                    _enabled = value;
                    UpdateTimerEvent();
                }
            }
        }

        /// <summary>
        /// Set true by TimerProc on each matching callback and cleared only by SetExpireMs;
        /// switching Enabled directly leaves it as it was.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Description("指定時間が経過したかどうかのフラグです。")]
        [Category("表示")]
        public bool IsExpired { get; private set; }

        #endregion
        //コンストラクタ
        public MmTimer()
        {
            InitalizeProperty();
        }

        /// <summary>
        /// コンポーネントによって使用されているリソースを解放します。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // The desposed flag makes any later Dispose call do nothing, so the critical section
            // is deleted and the handlers are released only once.
            if (disposing && !desposed)
            {
                desposed = true;
                // Stops the native timer and ends its resolution period before the callback goes.
                Enabled = false;
                UnsafeNativeMethods.DeleteCriticalSection(ref criticalSection);
                //タイマーイベントと関連づけをはずす
                teHandler -= new TimerEventHandler(TimerProc);
                // Clearing Tick releases every handler, including an Expire still pending from
                // SetExpireMs.
                Tick = null;
                base.Dispose(disposing);
            }
        }
        private bool desposed;

        //ISupportInitializeインターフェイスの宣言
        //初期化の開始を通知する
        public void BeginInit() { }
        //初期化の終了を通知する
        public void EndInit() { }

        /// <summary>
        /// プロパティの初期化
        /// </summary>
        private void InitalizeProperty()
        {
            //タイマ精度を1[ms]に設定
            Resolution = 1;
            //イベントを無効にする
            Enabled = false;
            //テイマーイベント生成
            teHandler += TimerProc;
            // オブジェクト初期化
            UnsafeNativeMethods.InitializeCriticalSection(out criticalSection);
        }

        /// <summary>
        /// ミリ秒で設定される OnTimer の有効化・無効化をする
        /// </summary>
        private void UpdateTimerEvent()
        {
            //デザインモードではないなら
            if (DesignMode == false)
            {
                //有効かつ頻度の設定値が0超過の場合
                if (Enabled && Interval > 0)
                {
                    //＋既に設定があるなら先に解除する
                    if (timerID != 0) { UnsafeNativeMethods.timeKillEvent(timerID); }
                    //マルチメディアタイマの精度設定
                    if (0 == UnsafeNativeMethods.timeBeginPeriod(Resolution))
                    {
                        //ユーザーパラメータ
                        UInt32 userCtx = 0;
                        //イベント生成
                        timerID = UnsafeNativeMethods.timeSetEvent(Interval, Resolution, teHandler, ref userCtx, TimePeriodic);
                    }
                }
                else
                {
                    //既に設定済みならタイマを解除して精度の設定を終わる
                    if (timerID != 0)
                    {
                        // timeEndPeriod with the same Resolution pairs with the timeBeginPeriod
                        // made when the timer started. Resetting timerID to 0 marks the timer as
                        // stopped, so a second disable skips this block.
                        UnsafeNativeMethods.timeKillEvent(timerID);
                        UnsafeNativeMethods.timeEndPeriod(Resolution);
                        timerID = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Signature of the callback handed to timeSetEvent. The instance passed is held in the
        /// teHandler field, so the garbage collector keeps the delegate reachable while native code
        /// can still call it.
        /// </summary>
        internal delegate void TimerEventHandler(uint id, uint msg, ref uint userCtx, uint rsv1, uint rsv2);

        /// <summary>
        /// ミリ秒ごとに Tick イベントに処理を実行する
        /// </summary>
        /// <param name="id"></param>
        /// <param name="msg"></param>
        /// <param name="userCtx"></param>
        /// <param name="rsv1"></param>
        /// <param name="rsv2"></param>
        private void TimerProc(uint id, uint msg, ref uint userCtx, uint rsv1, uint rsv2)
        {
            //この処理インスタンスのタイマーIDであるなら
            if (id == timerID)
            {
                //待ち時間が満了しました
                IsExpired = true;

                //処理が終わるまで別の処理が実行されないようにする
                UnsafeNativeMethods.EnterCriticalSection(ref criticalSection);
                // The try/finally releases the critical section even when a Tick handler throws,
                // so a later callback is not left waiting to enter it. Handlers run on the timer
                // callback thread, not on the UI thread.
                try
                {
                    //ミリ秒ごとに Tick イベントに処理を実行する（親から実行必要）
                    Tick?.Invoke();
                }
                finally
                {
                    // クリティカルセクション解放 
                    UnsafeNativeMethods.LeaveCriticalSection(ref criticalSection);
                }
            }
        }
        //DLL参照
        internal static class UnsafeNativeMethods
        {
            #region timeSetEvent
            /// <summary>
            /// タイマーイベントをセットします。
            /// ※基本的にhtimeridが0になることはありません。
            /// 　0はエラー発見用にとってあります。
            /// 　htimeridが0になった場合はGetLastErrorでエラーを発見し
            /// 　それに対する処置を施してください。
            /// </summary>
            /// <param name="msDelay"> イベント遅延時間（単位：ミリ秒）</param>
            /// <param name="msResolution"> 遅延時間の精度（単位：ミリ秒）</param>
            /// <param name="handler"> 呼び出すコールバック関数（Timer_Procプロシージャ）へのポインタ</param>
            /// <param name="userCtx"> コールバック関数に渡すユーザーパラメータ</param>
            /// <param name="eventType"> イベントタイプ</param>
            /// <returns> 成功すればTimerEvent型のタイマーIDを返却、失敗すれば0。</returns>
            [DllImport ( "winmm.dll" , SetLastError = true )]
            internal static extern uint timeSetEvent(uint msDelay, uint msResolution, TimerEventHandler handler, ref uint userCtx, uint eventType);

            /// <summary>
            /// timeSetEvent関数でセットしたイベントをキャンセルします。
            /// </summary>
            /// <param name="timerEventId"> タイマイベントアイディー</param>
            /// <returns>成功すれば、TIMERR_NOERROR = 0。 
            ///         イベントがセットされていなければ TIMERR_INVALPARAM 。
            /// </returns>
            [DllImport ( "winmm.dll" , SetLastError = true )]
            internal static extern uint timeKillEvent(uint timerEventId);

            /// <summary>
            /// マルチメディアタイマの精度設定する
            /// </summary>
            /// <param name="uMilliseconds">分解能（単位：ミリ秒）</param>
            /// <returns>成功すれば、TIMERR_NOERROR = 0。 
            ///         範囲がハードウエアで設定できないギリギリ以外であれば TIMERR_NOCANDO 。
            ///         その他は TIMERR_BASE
            ///</returns>
            [DllImport ( "winmm.dll" )]
            internal static extern uint timeBeginPeriod(uint uMilliseconds);

            /// <summary>
            /// マルチメディアタイマの精度クリア
            /// </summary>
            /// <param name="uMilliseconds">分解能（単位：ミリ秒）</param>
            /// <returns>成功すれば、TIMERR_NOERROR = 0。 
            ///         範囲がハードウエアで設定できないギリギリ以外であれば TIMERR_NOCANDO 。
            ///         その他は TIMERR_BASE。 
            ///</returns>
            [DllImport ( "winmm.dll" )]
            internal static extern uint timeEndPeriod(uint uMilliseconds);
            #endregion

            #region クリティカルセクション初期化
            //*****************************************
            //クリティカルセクションを初期化する
            //*****************************************
            [DllImport ( "kernel32.dll" )]
            internal static extern void InitializeCriticalSection(out CRITICAL_SECTION lpCriticalSection);
            //*****************************************
            //指定したクリティカルセクションオブジェクトの所有権を待機(別のスレッドの途中で終わるまで待機)
            //*****************************************
            [DllImport ( "kernel32.dll" )]
            internal static extern void EnterCriticalSection(ref CRITICAL_SECTION lpCriticalSection);

            //*****************************************
            //指定したクリティカルセクション オブジェクトの所有権を解放する
            //*****************************************
            [DllImport ( "kernel32.dll" )]
            internal static extern void LeaveCriticalSection(ref CRITICAL_SECTION lpCriticalSection);

            //*****************************************
            //クリティカルセクション オブジェクトの資源を解放する
            //*****************************************
            [DllImport ( "kernel32.dll" )]
            internal static extern void DeleteCriticalSection(ref CRITICAL_SECTION lpCriticalSection);
            #endregion
        }

        //*****************************************
        //引数　
        //　uint ms:満了時間経過されるミリ秒
        //戻り値　正常(0),エラー(1)
        //*****************************************
        public int SetExpireMs(uint ms)
        {
            // Because ms is unsigned, ms <= 0 matches only 0, and only then is 1 returned without
            // starting the timer. In both cases the timer has already been disabled and IsExpired
            // cleared.
            int ret = 0;
            //満了時間を設定する前に、有効にされているタイマを停止(処理を止めるなどをしたいから)
            Enabled = false;
            //満了したフラグをオフ
            IsExpired = false;
            //満了時間がゼロはエラー
            if (ms <= 0) { ret = 1; }
            else
            {
                //何ミリ秒に一回 Tick イベントを発生させるか？
                Interval = ms;
                //満了時間を考慮して 満了時間に一回満了した時の処理を実行するよう設定する
                Enabled = true;
                // Removing Expire before adding it keeps exactly one copy in Tick across repeated
                // calls. Example: SetExpireMs(500) with the default one-shot TimePeriodic starts
                // the timer; after 500 ms TimerProc sets IsExpired and invokes Tick, and Expire
                // then disables the timer.
                Tick -= Expire;
                Tick += Expire;
            }

            return ret;
        }

        /// <summary>
        /// SetExpireMs の満了時に一回だけタイマを停止する
        /// </summary>
        private void Expire()
        {
            // Runs inside TimerProc on the callback thread. It unhooks itself so it fires once,
            // and setting Enabled to false kills the event and ends the resolution period, leaving
            // IsExpired true for the caller to poll.
            Tick -= Expire;
            Enabled = false;
        }
    }
}
