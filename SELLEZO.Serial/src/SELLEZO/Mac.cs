/*
 * Converts integers to and from byte lists ordered most significant byte first, and turns strings
 * into fixed-length ASCII byte lists. IntToBytes clamps a long into the width picked by T before
 * making bytes. The BitConverterTo methods go the other way, padding short input with leading
 * zeros to 2, 4 or 8 bytes and reading it at that width. The methods keep no state and reverse
 * bytes only on a little-endian host, so the byte order of the result is the same on any host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SELLEZO
{
    public static class Mac //システムが持つMacroとの被りが発生しかけたので変更
    {
        //整数をリトルエンディアン配列に変換
        public static List<byte> IntToBytes<T>(Int64 value)
        {
            // T is matched by exact type against six integer types; for example
            // IntToBytes<Int16>(0x1234) gives 0x12 0x34.
            List<Byte> bytes = new List<byte>();
            //符号付2byte整数(short)',',変換した値の上限下限が型の制限を超えないようにしています
            if (typeof(T) == typeof(Int16))
            {
                // Clamping keeps Parse from throwing on an out-of-range value; Int16 with 40000
                // becomes 32767, giving 0x7F 0xFF.
                bytes = BitConverter.GetBytes(short.Parse(Math.Max(short.MinValue, Math.Min(short.MaxValue, value)).ToString("d"))).ToList();
            }
            //符号なし2byte整数(ushort)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(UInt16))
            {
                // A negative value becomes 0 here, so UInt16 with -5 gives 0x00 0x00.
                bytes = BitConverter.GetBytes(ushort.Parse(Math.Max(0, Math.Min(ushort.MaxValue, value)).ToString("d"))).ToList();
            }
            //符号なし4byte整数(uint)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(UInt32))
            {
                bytes = BitConverter.GetBytes(uint.Parse(Math.Max(0, Math.Min(uint.MaxValue, value)).ToString("d"))).ToList();
            }
            //符号付4byte整数(int)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(Int32))
            {
                bytes = BitConverter.GetBytes(int.Parse(Math.Max(int.MinValue, Math.Min(int.MaxValue, value)).ToString("d"))).ToList();
            }
            //符号なし8byte整数(ulong)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(UInt64))
            {
                // A negative value is clamped to zero; a long never passes ulong.MaxValue.
                bytes = BitConverter.GetBytes(ulong.Parse(Math.Max(0, value).ToString("d"))).ToList();
            }
            //符号付8byte整数(long)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(Int64))
            {
                bytes = BitConverter.GetBytes(long.Parse(Math.Max(long.MinValue, Math.Min(long.MaxValue, value)).ToString("d"))).ToList();

            }
            //符号なし1byte整数(byte)は、debug用の想定になります
            else
            {
                // Any other T gives one byte, clamped to 0 to 255; 5 gives 0x05.
                bytes = new List<byte> { byte.Parse(Math.Max(0, Math.Min(byte.MaxValue, value)).ToString("d")) };
            }
            // BitConverter gives host order, and reversing it puts the most significant byte
            // first; a one-byte list is unaffected.
            if (BitConverter.IsLittleEndian)
            {
                bytes.Reverse();
            }
            return bytes;
        }

        //リトルエンディアン配列整数へ変換
        public static int BitConverterToInt(List<byte> datas)
        {
            // bs is a copy, so the caller's list keeps its order; zero bytes in front widen a
            // shorter field, such as one or three bytes, to the width read.
            List<byte> bs = new byte[Math.Max(0, (datas.Count <= 2 ? 2 : 4) - datas.Count)].Concat(datas).ToList();
            // The list is read most significant byte first: {0x01,0x02} gives 258, while an empty
            // list is padded to two zeros and gives 0.
            if (BitConverter.IsLittleEndian)
            {
                bs.Reverse();
            }
            //符号付2byte整数
            if (datas.Count <= 2)
            {
                // Padding uses zeros, so {0xFF} reads as 255 while {0xFF,0xFF} reads as -1.
                return BitConverter.ToInt16(bs.ToArray(), 0);
            }
            //符号付4byte整数
            else
            {
                // Input longer than four bytes gets no padding; ToInt32 reads the first four
                // reversed bytes, which on a little-endian host are the last four of datas.
                return BitConverter.ToInt32(bs.ToArray(), 0);
            }
        }

        //リトルエンディアン配列64bit整数へ変換
        public static long BitConverterToLong(List<byte> datas)
        {
            // As in BitConverterToInt, a widened copy is reversed, not the caller's list.
            List<byte> bs = new byte[Math.Max(0, (datas.Count <= 2 ? 2 : datas.Count <= 4 ? 4 : 8) - datas.Count)].Concat(datas).ToList();
            if (BitConverter.IsLittleEndian)
            {
                bs.Reverse();
            }
            //符号付2byte整数
            if (datas.Count <= 2)
            {
                return BitConverter.ToInt16(bs.ToArray(), 0);
            }
            //符号付4byte整数
            else if (datas.Count <= 4)
            {
                // Three bytes are padded to four: {0x80,0x00,0x00} gives 8388608, with no sign
                // taken from the top byte.
                return BitConverter.ToInt32(bs.ToArray(), 0);
            }
            //符号付8byte整数
            else
            {
                // Beyond eight bytes, only the last eight of datas are read on a little-endian
                // host.
                return BitConverter.ToInt64(bs.ToArray(), 0);
            }
        }

        //リトルエンディアン配列Unsigned整数へ変換
        public static uint BitConverterToUInt(List<byte> datas)
        {
            // A widened copy is reversed here as well.
            List<byte> bs = new byte[Math.Max(0, (datas.Count <= 2 ? 2 : 4) - datas.Count)].Concat(datas).ToList();
            if (BitConverter.IsLittleEndian)
            {
                bs.Reverse();
            }
            //符号なし2byte整数
            if (datas.Count <= 2)
            {
                // Unsigned reading makes {0xFF,0xFF} give 65535, where BitConverterToInt gives -1.
                return BitConverter.ToUInt16(bs.ToArray(), 0);
            }
            //符号なし4byte整数
            else
            {
                return BitConverter.ToUInt32(bs.ToArray(), 0);
            }
        }

        //リトルエンディアン配列64bitUnsigned整数へ変換
        public static ulong BitConverterToULong(List<byte> datas)
        {
            // A widened copy is reversed here as well.
            List<byte> bs = new byte[Math.Max(0, (datas.Count <= 2 ? 2 : datas.Count <= 4 ? 4 : 8) - datas.Count)].Concat(datas).ToList();
            if (BitConverter.IsLittleEndian)
            {
                bs.Reverse();
            }
            //符号なし2byte整数
            if (datas.Count <= 2)
            {
                return BitConverter.ToUInt16(bs.ToArray(), 0);
            }
            //符号なし4byte整数
            else if (datas.Count <= 4)
            {
                return BitConverter.ToUInt32(bs.ToArray(), 0);
            }
            //符号なし8byte整数
            else
            {
                return BitConverter.ToUInt64(bs.ToArray(), 0);
            }
        }

        //文字列をListに変換
        public static List<byte> StringToByteList(string str,int length = 0)
        {
            if (length <= 0)
            {
                // Zero or a negative length keeps the whole string.
                length = str.Length;
            }
            List<byte> bytes = new List<byte>(length);
            string s = str.Substring(0, Math.Min(length, (str.Length)));
            // ASCII gives one byte per character, with '?' for any non-ASCII character, so the
            // count never passes length. For example ("AB",4) gives 0x41 0x42 0x00 0x00 and
            // ("ABCDE",3) gives 0x41 0x42 0x43.
            bytes.AddRange(Encoding.ASCII.GetBytes(s));
            bytes.AddRange(Enumerable.Repeat((byte)0x00, bytes.Capacity - bytes.Count));
            return bytes;
        }
    }
}
