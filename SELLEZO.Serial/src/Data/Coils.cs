using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLEZO.Serial.Data
{
  /// <summary>
  /// I/Oコイルクラス
  /// </summary>
  public class Coils
  {
    /// <summary>
    /// Inputs and outputs both hold this many bits, and indexes must stay below it.
    /// </summary>
    private const int IOSize = 128;

    /// <summary>
    /// 入力信号
    /// </summary>
    private readonly List<bool> Inputs = null;
    /// <summary>
    /// 出力信号
    /// </summary>
    private readonly List<bool> Outputs = null;

    /// <summary>
    /// 初期化
    /// </summary>
    public Coils()
    {
      // Each list is filled with false entries so that index assignment works without adding items
      // first.
      this.Inputs = new List<bool>(new bool[Coils.IOSize]);
      this.Outputs = new List<bool>(new bool[Coils.IOSize]);
    }
    /// <summary>
    /// 出力信号を書き込む
    /// </summary>
    /// <param name="bAddress">書込みアドレス</param>
    /// <param name="bLength">書込みビット数</param>
    /// <param name="data">書込みデータ</param>
    /// <returns>成功：true, 失敗：false</returns>
    public bool WriteOutDatas(int bAddress, int bLength, List<bool> data)
    {
      // 終了1を算出
      int end1 = bAddress + bLength;

      // (終了1が)入力信号データの個数より大きい場合は、終了2を算出
      if (end1 > bAddress + data.Count)
      {
        // The end is clipped to the number of supplied bits so that data is never read past its
        // end.
        end1 = bAddress + data.Count;
      }

      // 出力信号の個数を取得
      int outputCount = this.Outputs?.Count ?? 0;

      // 出力信号の個数が小さければ、出力信号の個数を終了とする
      if (outputCount < end1)
      {
        // The end is clipped to the output size; bits beyond it are dropped rather than raising an
        // error.
        end1 = outputCount;
      }


      // 出力信号のデータを書き込む
      for (int i = bAddress; i<end1; i++)
      {
        // The source index is relative to bAddress, so data[0] goes to bAddress.
        this.WriteData(i, data[i - bAddress], true);
      }

      // This always returns true, even when clipping dropped some or all bits.
      return true;
    }

    /// <summary>
    /// 入力信号を書き込む
    /// </summary>
    /// <param name="bAddress">書込みアドレス</param>
    /// <param name="data">書込みデータ</param>
    /// <returns>成功：true, 失敗：false</returns>
    public bool WriteInData(int bAddress, bool data)
    {
      return this.WriteData(bAddress, data, false);
    }

    /// <summary>
    /// 出力信号を書き込む
    /// </summary>
    /// <param name="bAddress">書込みアドレス</param>
    /// <param name="data">書込みデータ</param>
    /// <returns>成功：true, 失敗：false</returns>
    public bool WriteOutData(int bAddress, bool data)
    {
      return this.WriteData(bAddress, data, true);
    }

    /// <summary>
    /// 信号を書き込む
    /// </summary>
    /// <param name="bAddress">書込みアドレス</param>
    /// <param name="data">書込みデータ</param>
    /// <param name="isOutput">true:出力 </param>
    /// <returns>成功：true, 失敗：false</returns>
    private bool WriteData(int bAddress, bool data, bool isOutput = false)
    {
      if (isOutput == true)
      {
        // There is no range check here; an index outside 0..127 throws.
        this.Outputs[bAddress] = data;
      }
      else
      {
        this.Inputs[bAddress] = data;
      }
      return true;
    }

    /// <summary>
    /// 入力信号を書き込む
    /// </summary>
    /// <param name="bAddress">書込みアドレス</param>
    /// <param name="bLength">書込みビット数</param>
    /// <param name="data">書込みデータ</param>
    /// <returns>成功：true, 失敗：false</returns>
    public bool WriteInDatas(int bAddress, int bLength, List<byte> data)
    {
      return this.WriteDatas(bAddress, bLength, data, false);
    }

    /// <summary>
    /// 出力信号を書き込む
    /// </summary>
    /// <param name="bAddress">書込みアドレス</param>
    /// <param name="bLength">書込みビット数</param>
    /// <param name="data">書込みデータ</param>
    /// <returns>成功：true, 失敗：false</returns>
    public bool WriteOutDatas(int bAddress, int bLength, List<byte> data)
    {
      return this.WriteDatas(bAddress, bLength, data, true);
    }

    /// <summary>
    /// 信号を書き込む
    /// </summary>
    /// <param name="bAddress">書込みアドレス</param>
    /// <param name="bLength">書込みビット数</param>
    /// <param name="data">書込みデータ</param>
    /// <param name="isOutput">出力信号</param>
    /// <returns>成功：true, 失敗：false</returns>
    private bool WriteDatas(int bAddress, int bLength, List<byte> data, bool isOutput = false)
    {
      // 信号リストをセットする
      var signals = this.Inputs;

      if (isOutput == true)
      {
        signals = this.Outputs;
      }

      // 1バイトを１ビットに展開する
      List<bool> list = new List<bool>(bLength);
      // Each byte yields 8 bits, least significant first; for example 0x05 gives true, false,
      // true, false, false, false, false, false.
      foreach (var p in data)
      {
        int buf = p;
        for (int i = 0; i < 8; i++)
        {
          list.Add(System.Convert.ToBoolean(buf & 1));
          buf >>= 1;
        }
      }

      // 終了1を算出
      int end1 = bAddress + bLength;
      // データの個数より大きい場合は、終了2を算出
      if (end1 > bAddress + list.Count)
      {
        // When bLength is more than 8 times the byte count, only the unpacked bits are written.
        end1 = bAddress + list.Count;
      }

      // 信号の個数を取得
      int signalCount = signals?.Count ?? 0;

      // 信号の個数が小さければ、信号の個数を終了とする
      if (signalCount < end1)
      {
        // The write is limited to the signal list size, so any overflow is dropped quietly.
        end1 = signalCount;
      }

      // 信号データを入力信号、または、出力信号に書き込む
      for (int i = bAddress; i < end1; i++)
      {
        signals[i] = list[i - bAddress];
      }

      return true;
    }


    /// <summary>
    /// ロジック信号（入力信号）を読み込む
    /// </summary>
    /// <param name="bAddress">読込みアドレス</param>
    /// <param name="bLength">読込みビット数</param>
    /// <returns>読込みデータ</returns>
    public List<bool> ReadInData(uint bAddress, uint bLength)
    {
      return this.ReadData(bAddress, bLength, false);
    }

    /// <summary>
    /// ロジック信号（出力信号）を読み込む
    /// </summary>
    /// <param name="bAddress">読込みアドレス</param>
    /// <param name="bLength">読込みビット数</param>
    /// <returns>読込みデータ</returns>
    public List<bool> ReadOutData(uint bAddress, uint bLength)
    {
      return this.ReadData(bAddress, bLength, true);
    }

    /// <summary>
    /// ロジック信号を読み込む
    /// </summary>
    /// <param name="bAddress">読込みアドレス</param>
    /// <param name="bLength">読込みビット数</param>
    /// <param name="isOutput">出力信号</param>
    /// <returns>読込みデータ</returns>
    private List<bool> ReadData(uint bAddress, uint bLength, bool isOutput = false)
    {
      uint length = bLength;
      
      // 読込み対象の入出力信号リストを選出する
      var signals = this.Inputs;
      if(isOutput==true)
      {
        signals = this.Outputs;
      }

      // The length is shortened so that the range ends at the list end; an address past the end
      // still makes GetRange throw.
      if ((bAddress + length) > signals.Count)
      {
        length = (uint)signals.Count - bAddress;
      }


      return signals.GetRange((int)bAddress, (int)length);
    }

  }
}
