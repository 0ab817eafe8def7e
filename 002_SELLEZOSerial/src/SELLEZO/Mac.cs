using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SELLEZO
{
    /// <summary>
    /// Shared conversions between integers, text and big-endian byte lists, used when message
    /// fields are built and read.
    /// </summary>
    public static class Mac //システムが持つMacroとの被りが発生しかけたので変更
    {
        //整数をリトルエンディアン配列に変換
        public static List<byte> IntToBytes<T>(Int64 value)
        {
            // The result is always big-endian: the value is clamped to the range of T, converted,
            // then reversed on little-endian hosts.
            List<Byte> bytes21 = new List<byte>();
            //符号付2byte整数(short)',',変換した値の上限下限が型の制限を超えないようにしています
            if (typeof(T) == typeof(Int16))
            {
                // Clamping comes before the parse, so out-of-range input saturates rather than
                // throwing; 40000 becomes 32767, giving 0x7F 0xFF.
                bytes21 = BitConverter.GetBytes(short.Parse(Math.Max(-32768, Math.Min(32767, value)).ToString("d"))).ToList();
            }
            //符号なし2byte整数(ushort)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(UInt16))
            {
                bytes21 = BitConverter.GetBytes(ushort.Parse(Math.Max(0, Math.Min(65535, value)).ToString("d"))).ToList();
            }
            //符号なし4byte整数(uint)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(UInt32))
            {
                // The uint branch clamps only from below to zero, so a negative value gives four
                // zero bytes.
                bytes21 = BitConverter.GetBytes(uint.Parse(Math.Max(0, Math.Min(4294967295, value)).ToString("d"))).ToList();
            }
            //符号付4byte整数(int)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(Int32))
            {
                bytes21 = BitConverter.GetBytes(int.Parse(Math.Max(-2147483648, Math.Min(2147483647, value)).ToString("d"))).ToList();
            }
            //符号なし8byte整数(ulong)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(UInt64))
            {
                // The cast runs before the clamp, so a negative value wraps; -1 becomes
                // ulong.MaxValue and eight 0xFF bytes.
                bytes21 = BitConverter.GetBytes(ulong.Parse(Math.Max(0, Math.Min(ulong.MaxValue, unchecked((ulong)value))).ToString("d"))).ToList();
            }
            //符号付8byte整数(long)',',変換した値の上限下限が型の制限を超えないようにしています
            else if (typeof(T) == typeof(Int64))
            {
                bytes21 = BitConverter.GetBytes(long.Parse(Math.Max(long.MinValue, Math.Min(long.MaxValue, value)).ToString("d"))).ToList();

            }
            //符号なし1byte整数(byte)は、debug用の想定になります
            else
            {
                // Any other T goes through byte.Parse, which throws outside 0 to 255, and it emits
                // two bytes, not one; 5 gives 0x00 0x05.
                bytes21 = BitConverter.GetBytes(Int16.Parse(byte.Parse(value.ToString()).ToString())).ToList();
            }
            // BitConverter follows host order, so the reversal here is what makes the output
            // big-endian.
            if (BitConverter.IsLittleEndian)
            {
                bytes21.Reverse();
            }
            return bytes21;
        }

        //リトルエンディアン配列整数へ変換
        public static int BitConverterToInt(List<byte> datas)
        {
            // bs is the same list as datas, so the Reverse below reorders the caller's list in
            // place; a second call on the same list reads the bytes backwards.
            List<byte> bs = datas;
            if (BitConverter.IsLittleEndian)
            {
                bs.Reverse();
            }
            //符号付2byte整数
            if (datas.Count <= 2)
            {
                // A list of fewer than two bytes throws in BitConverter, as does a three-byte list
                // below.
                return BitConverter.ToInt16(bs.ToArray(), 0);
            }
            //符号付4byte整数
            else
            {
                // Only the first four bytes are read here, so any bytes past four are ignored.
                return BitConverter.ToInt32(bs.ToArray(), 0);
            }
        }

        //リトルエンディアン配列64bit整数へ変換
        public static long BitConverterToLong(List<byte> datas)
        {
            // As in BitConverterToInt, the caller's list is reversed in place.
            List<byte> bs = datas;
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
                return BitConverter.ToInt32(bs.ToArray(), 0);
            }
            //符号付8byte整数
            else
            {
                return BitConverter.ToInt64(bs.ToArray(), 0);
            }
        }

        //リトルエンディアン配列Unsigned整数へ変換
        public static uint BitConverterToUInt(List<byte> datas)
        {
            // The caller's list is reversed in place here as well.
            List<byte> bs = datas;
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
            else
            {
                return BitConverter.ToUInt32(bs.ToArray(), 0);
            }
        }

        //リトルエンディアン配列64bitUnsigned整数へ変換
        public static ulong BitConverterToULong(List<byte> datas)
        {
            // The caller's list is reversed in place here as well.
            List<byte> bs = datas;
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
            // A length of zero or less means the whole string, so no padding is added.
            if (length <= 0)
            {
                length = str.Length;
            }
            // The capacity holds the target length, and the padding below is measured from it.
            List<byte> bytes = new List<byte>(length);
            string s = str.Substring(0, Math.Min(length, (str.Length)));
            bytes.AddRange(Encoding.ASCII.GetBytes(s));
            // Zero bytes fill up to length; "AB" with length 4 gives 0x41 0x42 0x00 0x00. A longer
            // string is cut to length before encoding.
            bytes.AddRange(Enumerable.Repeat((byte)0x00, bytes.Capacity - bytes.Count));
            return bytes;
        }
    }
}
