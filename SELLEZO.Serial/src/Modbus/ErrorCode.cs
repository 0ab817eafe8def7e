namespace SELLEZO.Serial.Modbus
{
    /// <summary>
    /// 指定できるエラーコードを定義した値です。
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// エラーなしです。
        /// </summary>
        Success = 0,
        /// <summary>
        /// 無効な引数です。
        /// </summary>
        IllegalArgumentError = 1,
        /// <summary>
        /// 関数が非同期で呼び出され、前回の呼び出しが完了する前に再び呼び出されました。
        /// </summary>
        IllegalStateError = 2,
        /// <summary>
        /// 関数の実行中に、キャンセル要求が行われました。
        /// </summary>
        Canceled = 3,

        // I/O エラー
        /// <summary>
        /// 一つのI/O エラーが発生しました。
        /// </summary>
        IoErrorClass = 0x40,
        /// <summary>
        /// I/O エラーです。
        /// </summary>
        IoError = 0x41,
        /// <summary>
        /// コミュニケーション ポートを開くときにエラーが発生しました。
        /// </summary>
        OpenError = 0x42,
        /// <summary>
        /// コミュニケーション ポートは、既に別のプログラムによって開かれています。
        /// </summary>
        PortAlreadyOpen = 0x43,
        /// <summary>
        /// TCP のサーバーへの接続に失敗しました。
        /// </summary>
        TcpioConnectError = 0x44,
        /// <summary>
        /// コネクションが予期せず閉じています。
        /// </summary>
        ConnectionClosedError = 0x45,
        /// <summary>
        /// ソケットライブラリでエラーが発生しました。
        /// </summary>
        SocketLibError = 0x46,
        /// <summary>
        /// 指定された IP アドレスおよびポート番号は既に使われています。
        /// </summary>
        PortAlreadyBound = 0x47,
        /// <summary>
        /// ポートリスンに失敗しました。
        /// </summary>
        ListenFailed = 0x48,
        /// <summary>
        /// シリアルポートが存在しないためにアクセスに失敗しました。
        /// </summary>
        PortNoAccess = 0x49,
        /// <summary>
        /// 指定したシリアルポートが有効ではありません。
        /// </summary>
        PortNotAvail = 0x4A,

        // エラーを解析する
        /// <summary>
        /// 解析エラーです。
        /// </summary>
        ProtocolErrorClass = 0x80,
        /// <summary>
        /// チェックサムが一致しません。
        /// </summary>
        ChecksumError = 0x81,
        /// <summary>
        /// 受信フレームが異常です。
        /// </summary>
        InvalidFrameError = 0x82,
        /// <summary>
        /// 機能コードが一致していません。
        /// </summary>
        InvalidReplyError = 0x83,
        /// <summary>
        /// 応答待ちでタイムアウトしました。
        /// </summary>
        ReplyTimeoutError = 0x84,
        /// <summary>
        /// 送信時にタイムアウトしました。
        /// </summary>
        SendTimeoutError = 0x85,

        // Modbus 通信エラー
        /// <summary>
        /// Modbus 通信エラーです。
        /// </summary>
        ExceptionResponse = 0x20,
        /// <summary>
        /// 非法機能コードです。
        /// </summary>
        IllegalFunctionResponse = 0x21,
        /// <summary>
        /// 非法アドレスのデータアドレスです。
        /// </summary>
        IllegalAddressResponse = 0x22,
        /// <summary>
        /// 非法データ値です。
        /// </summary>
        IllegalValueResponse = 0x23,
        /// <summary>
        /// 非法応答です。
        /// </summary>
        IllegalSlaveFailureResponse = 0x24,
    }
}
