/*
 * Holds a register image as a flat list of 75264 zeroed bytes, addressed in 16-bit words, so word
 * n occupies bytes 2n and 2n+1. Reads and writes turn word addresses and lengths into byte
 * offsets. Writes are clamped to both the supplied data and the end of the array, while a read
 * that runs past the end returns null. Each word is stored high byte first, and the byte, word and
 * double-word accessors all go through Read, so they share that layout.
 */
using SELLEZO.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLEZO.Serial.Data
{
  /// <summary>
  /// レジスタクラス
  /// </summary>
  public class Register : List<byte>, ICloneable
  {
    /// <summary>
    /// True: リトルエンディアンCTRL, false: ビッグエンディアンCTRL
    /// </summary>
    public const bool IsControllerLittleEndian = false;

    /// <summary>
    /// レジスタ配列サイズ
    /// </summary>
    private const int size = 75264;

    public Register()
    {
      // Setting the capacity before filling lets the list allocate its full backing store once.
      Capacity = size;
      AddRange(new byte[size]);
    }

    /// <summary>
    /// シャローコピー
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
      return MemberwiseClone();
    }

    /// <summary>
    /// ディープコピー
    /// </summary>
    /// <returns>コピーしたレジスタ</returns>
    public Register DeepCopy()
    {
      return (Register)Common.DeepCopy(this);
    }

    /// <summary>
    /// レジスタデータを全てを読み込む
    /// </summary>
    /// <returns>読込みデータ</returns>
    public List<byte> Read()
    {
      // 37632 words is exactly the 75264-byte array, so this returns every byte.
      return Read(0, 37632);
    }

    /// <summary>
    /// レジスタデータを読み込む
    /// </summary>
    /// <param name="waddress">読込みアドレス</param>
    /// <param name="wlength">読込みワード数</param>
    /// <returns>読込みデータ</returns>
    public List<byte> Read(uint waddress, uint wlength)
    {
      // Shifting left by one doubles the word offset into a byte offset, so word 3 starts at byte
      // 6.
      uint bAddress = waddress << 1;
      uint bLength = wlength << 1;
      // A span ending past the array gives null rather than a partial range.
      if (this.Count >= (bAddress + bLength))
      {
        return GetRange((int)bAddress, (int)bLength);
      }
      return null;
    }

    /// <summary>
    /// レジスタデータを書き込む
    /// </summary>
    /// <param name="wAddress">書込みアドレス</param>
    /// <param name="wLength">書込みワード数</param>
    /// <param name="data">書込みデータ</param>
    /// <returns></returns>
    public bool Write(uint wAddress, uint wLength, List<byte> data)
    {
      uint bAddress = wAddress << 1;
      uint bLength = wLength << 1;


      uint bEnd = bAddress + bLength;
      // The end is cut to the data actually supplied. For example, wAddress 3 and wLength 2 give
      // bytes 6 to 10, but with 2 data bytes only bytes 6 and 7 are written.
      if (bLength > (uint)(data?.Count ?? 0))
      {
        bEnd = bAddress + (uint)(data?.Count ?? 0);
      }

      uint count = (uint)this.Count;
      if (count < bEnd)
      {
        bEnd = count;
      }


      for (uint i = bAddress; i < bEnd; i++)
      {
        this[(int)i] = data[(int)(i - bAddress)];
      }

      // True is returned even when clamping shortened or skipped the copy.
      return true;
    }

    /// <summary>
    /// レジスタデータを読み込む(上位バイト)
    /// </summary>
    /// <param name="wAddress">読込みアドレス</param>
    /// <returns>読込みデータ</returns>
    public byte ReadHiByte(uint wAddress)
    {
      List<byte> ret = this.Read(wAddress, 1);
      if(ret.Count == 2)
      {
        // Index 0 is the high byte because words are stored high byte first.
        return ret[0];
      }
      return 0;
    }

    /// <summary>
    /// 指定したレジスタ書きこみアドレスに数値を書き込む(上位バイト)
    /// </summary>
    /// <param name="wAddress">書込みアドレス</param>
    /// <param name="value">書込み値</param>
    public void WriteHiByte(uint wAddress, byte value)
    {
      List<byte> data = this.Read(wAddress, 1);
      if (data.Count == 2)
      {
        data[0] = value;
        // A length of two words with only two data bytes is clamped by Write to those two bytes,
        // so only this word changes.
        this.Write(wAddress, 2, data);
      }
    }

    /// <summary>
    /// 指定したレジスタ書きこみアドレスから値を読み込む(下位バイト)
    /// </summary>
    /// <param name="wAddress">読込みアドレス</param>
    /// <returns>読込み値</returns>
    public byte ReadLoByte(uint wAddress)
    {
      List<byte> buf = Read(wAddress, 1);
      if (buf.Count == 2)
      {
        return buf[1];
      }
      return 0;
    }

    /// <summary>
    /// 指定したレジスタ書きこみアドレスに数値を書き込む(下位バイト)
    /// </summary>
    /// <param name="wAddress">書込みアドレス</param>
    /// <param name="value">書込み値</param>
    public void WriteLoByte(uint wAddress, byte value)
    {
      List<byte> data = Read(wAddress, 1);
      if (data.Count == 2)
      {
        data[1] = value;
        Write(wAddress, 2, data);
        return;
      }
    }

    /// <summary>
    /// 指定したレジスタ書きこみアドレスから値を読み込む(ワード)
    /// </summary>
    /// <param name="wAddress">読込みアドレス</param>
    /// <returns>読込み値</returns>
    public int ReadWord(uint wAddress)
    {
      return this.ReadWord<int>(wAddress);
    }

    /// <summary>
    /// 指定したレジスタ書きこみアドレスから値を読み込む(ワード)
    /// </summary>
    /// <param name="wAddress">読込みアドレス</param>
    /// <returns>読込み値</returns>
    public T ReadWord<T>(uint wAddress) where T : struct
    {
      List<byte> data = Read(wAddress, 1);
      if (data?.Count == 2)
      {
        if (BitConverter.IsLittleEndian)
        {
          // Reversing turns the stored high-first pair into host order for BitConverter. The bytes
          // FF FE read as -2 for Int32 and as 65534 for UInt32.
          data.Reverse();
        }

        if (typeof(T) == typeof(UInt32))
        {
          return (T)(object)(UInt32)BitConverter.ToUInt16(data.ToArray(), 0);
        }
        else if (typeof(T) == typeof(Int32))
        {
          return (T)(object)(Int32)BitConverter.ToInt16(data.ToArray(), 0);
        }
      }
      return (T)(object)0;
    }

    public long ReadDWord(uint wAddress)
    {
      // Two words are read, and the first is the high half. The bytes 00 01 00 02 give 0x00010002,
      // which is 65538, as a signed 32-bit value widened to long.
      List<byte> data = Read(wAddress, 2);
      if (4 == data.Count)
      {
        if (BitConverter.IsLittleEndian)
        {
          data.Reverse();
        }
        return BitConverter.ToInt32(data.ToArray(), 0);
      }
      return 0L;
    }
  }
}
