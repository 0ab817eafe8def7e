using SELLEZO.Serial.Modbus;
using SELLEZO.Serial.Modbus.Rtu;

namespace SELLEZO.Serial
{
  /// <summary>
  /// ロギング情報ウィンドウインタフェース
  /// </summary>
  public interface ILogForm
  {
    /// <summary>
    /// 通信クライアント
    /// </summary>
    Client Client { get; set; }

    /// <summary>
    /// 初めての表示
    /// </summary>
    void ShowWindow();

    /// <summary>
    /// 表示するロギング情報を更新する
    /// </summary>
    /// <param name="e">受信データ</param>
    void SetLogDatas(ReceiveEventArgs e);

    /// <summary>
    /// 表示する周期データを更新する
    /// </summary>
    /// <param name="e">受信データ</param>
    void SetCyclicDatas(ReceiveEventArgs e);

    /// <summary>
    /// Show, Hide and Visible match the Windows Forms members, so a Form can fulfil them without
    /// extra code.
    /// </summary>
    void Show();

    void Hide();

    bool Visible { get; set; }
}
}
