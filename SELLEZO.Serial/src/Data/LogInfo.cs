using System;
using System.Collections.Generic;

namespace SELLEZO.Serial.Data
{
  /// <summary>
  /// ロギング情報を管理するクラス
  /// </summary>
  public class LogInfo
  {
    /// <summary>
    /// アラーム次回書込みアドレス
    /// </summary>
    private uint _alarmNextAddress;

    /// <summary>
    /// アラーム次回書込みアドレス
    /// </summary>
    public uint AlarmNextAddress 
    { 
      get { return _alarmNextAddress; }
      private set
      {
        // Values outside StartEepAddress..EndEepAddress are silently ignored, so the property
        // keeps its previous value (zero on a fresh instance).
        if (AlarmLogDataList.StartEepAddress <= value && value <= AlarmLogDataList.EndEepAddress)
        {
          _alarmNextAddress = value;
        }
      }
    }

    /// <summary>
    /// アラームデータ個数
    /// </summary>
    public uint AlarmDataCount { get; private set; }

    /// <summary>
    /// 動作時間
    /// </summary>
    public uint MainteDataCount { get; private set; }

    /// <summary>
    /// 総動作時間
    /// </summary>
    public double TotalOperatingHour
    {
      // Each maintenance count is half an hour; for example 7 counts give 3.5 hours.
      get { return (double)this.MainteDataCount * 0.5D; }
    }

    /// <summary>
    /// 総動作回数
    /// </summary>
    public uint TotalIOCount { get; private set; }

    /// <summary>
    /// 総走行距離
    /// </summary>
    public uint TotalTraveledDistance { get; private set; }
    /// <summary>
    /// アラーム読込み開始インデックス
    /// </summary>
    public uint StartIndex
    {
      // At the base address reading starts from index 128; otherwise the offset is counted in
      // 16-byte records, so 0x7820 gives index 2.
      get { return (AlarmNextAddress == AlarmLogDataList.StartEepAddress) ? AlarmLogDataList.MaxAlarmDataCount : (AlarmNextAddress - AlarmLogDataList.StartEepAddress) / AlarmLogDataList.BlockSize; }
    }

    public LogInfo(List<byte> infoData)
    {
      // With fewer than 16 bytes nothing is decoded and every counter stays zero.
      if (16 <= infoData.Count)
      {
        // 動作時間 11-13
        List<byte> buf = new List<byte> { (byte)0 };
        // A zero byte is put in front of the 3-byte field so that it can be decoded as a 4-byte
        // value.
        buf.AddRange(infoData.GetRange(2, 3));
        this.MainteDataCount = Mac.BitConverterToUInt(buf);

        // アラーム次回書込みアドレス 14-15
        this.AlarmNextAddress = Mac.BitConverterToUInt(infoData.GetRange(5, 2));

        // アラームデータ個数 16-17
        this.AlarmDataCount = Mac.BitConverterToUInt(infoData.GetRange(7, 2));

        // 総動作回数 18-20
        buf = new List<byte> { (byte)0 };
        buf.AddRange(infoData.GetRange(9, 3));
        this.TotalIOCount = Mac.BitConverterToUInt(buf);

        // 総走行距離 21-24
        this.TotalTraveledDistance = Mac.BitConverterToUInt(infoData.GetRange(12, 4));
      }
    }
  }
}
