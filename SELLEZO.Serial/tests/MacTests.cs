/*
 * Unit tests for the byte conversions of Mac. IntToBytes writes a value as big-endian bytes at the
 * width of the type argument, after clamping it to that type's range. The BitConverterTo readers
 * turn such lists back into numbers and accept lists shorter than the type. StringToByteList turns
 * text into bytes, padded with zeros or cut to a length.
 */
using System.Collections.Generic;
using Xunit;

namespace SELLEZO.Serial.Tests
{
    public class MacTests
    {
        [Fact]
        public void IntToBytesGivesBigEndianBytesClampedToTheType()
        {
            Assert.Equal(new byte[] { 0x12, 0x34 }, Mac.IntToBytes<ushort>(0x1234));
            // 40000 is above short.MaxValue (32767), so it clamps to 7F FF instead of wrapping;
            // below, -40000 clamps to -32768, which is 80 00.
            Assert.Equal(new byte[] { 0x7F, 0xFF }, Mac.IntToBytes<short>(40000));
            Assert.Equal(new byte[] { 0x80, 0x00 }, Mac.IntToBytes<short>(-40000));
            // A negative value has no unsigned form, so -5 and -1 clamp to zero instead of giving
            // two's-complement bytes.
            Assert.Equal(new byte[] { 0, 0 }, Mac.IntToBytes<ushort>(-5));
            // A negative value within a signed type's range keeps its two's-complement form: -2 as
            // an int is FF FF FF FE.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, Mac.IntToBytes<int>(-2));
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, Mac.IntToBytes<uint>(-1));
            // 0x100000000 is 2^32, so the long result needs its fifth byte from the right.
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 0 }, Mac.IntToBytes<long>(0x100000000));
            Assert.Equal(new byte[] { 5 }, Mac.IntToBytes<byte>(5));
        }

        [Fact]
        public void BitConvertersReadBigEndianBytesBack()
        {
            // The signed readers take the sign from the top bit of the first byte: two bytes FF FE
            // read as -2, here and as a long below.
            Assert.Equal(-2, Mac.BitConverterToInt(new List<byte> { 0xFF, 0xFE }));
            Assert.Equal(0x01020304, Mac.BitConverterToInt(new List<byte> { 1, 2, 3, 4 }));
            // The unsigned readers do not extend the sign, so the same FF FE gives 65534.
            Assert.Equal(0xFFFEu, Mac.BitConverterToUInt(new List<byte> { 0xFF, 0xFE }));
            Assert.Equal(0xFFFFFFFEu, Mac.BitConverterToUInt(new List<byte> { 0xFF, 0xFF, 0xFF, 0xFE }));
            Assert.Equal(-2L, Mac.BitConverterToLong(new List<byte> { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFE }));
            Assert.Equal(-2L, Mac.BitConverterToLong(new List<byte> { 0xFF, 0xFE }));
            Assert.Equal(0x0102030405060708UL, Mac.BitConverterToULong(new List<byte> { 1, 2, 3, 4, 5, 6, 7, 8 }));
            Assert.Equal(0x0102UL, Mac.BitConverterToULong(Mac.IntToBytes<ushort>(0x0102)));
            // Three bytes 01 02 03 read as 0x010203, which is 66051.
            Assert.Equal(0x010203, Mac.BitConverterToInt(new List<byte> { 1, 2, 3 }));
            Assert.Equal(5u, Mac.BitConverterToUInt(new List<byte> { 5 }));
        }

        [Fact]
        public void StringToByteListPadsOrCuts()
        {
            Assert.Equal(new byte[] { 0x41, 0x42, 0, 0 }, Mac.StringToByteList("AB", 4));
            Assert.Equal(new byte[] { 0x41, 0x42 }, Mac.StringToByteList("ABCD", 2));
            Assert.Equal(new byte[] { 0x41, 0x42 }, Mac.StringToByteList("AB"));
        }
    }
}
