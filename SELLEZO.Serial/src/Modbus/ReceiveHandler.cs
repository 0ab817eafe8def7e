namespace SELLEZO.Serial.Modbus
{
    /// <summary>
    /// レスポンス受信デリゲートです。
    /// </summary>
    /// <param name="sender">イベント送信元</param>
    /// <param name="e">イベントデータ</param>
    public delegate void ReceiveHandler(object sender, ReceiveEventArgs e);
}
