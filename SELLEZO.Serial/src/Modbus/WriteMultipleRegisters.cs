/*
 * Builds Modbus Write Multiple Registers requests, splitting a long write into frames of at most
 * 0x7C words. After each reply, it writes the sent data into a local register map once the reply
 * echoes the request's address and count. SetQueryInformation fills the query and reply lists in
 * step, SetQueryMessage frames them, and UpdateData and StoreResponse handle each reply by index.
 */
using SELLEZO.Serial.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLEZO.Serial.Modbus
{
    /// <summary>
    /// 複数デバイスへの書込みメッセージ
    /// </summary>
    public class WriteMultipleRegisters : MessageFrame
    {
        public override void SetQueryInformation(ushort startAddress, ushort word, List<byte> datas)
        {
            FunctionCode = FunctionCode.WriteMultipleRegisters;
            var currentAddress = (int)startAddress;
            var remainWords = word;
            while (0 < remainWords)
            {
                // For example, 300 words from 0x0100 give frames of 124 words at 0x0100, 124 at
                // 0x017C and 52 at 0x01F8, taking data bytes 0–247, 248–495 and 496–599.
                var requestWords = Math.Min(remainWords, (ushort)0x7C);
                // The byte offset is twice the word offset; if datas holds fewer than word*2
                // bytes, GetRange throws.
                var data = datas.GetRange((currentAddress - startAddress) << 1, requestWords << 1);
                Query.Add(new Frame
                {
                    FunctionCode = (byte)FunctionCode,
                    Information = Frame.GetBytes((ushort)currentAddress).ToList().Concat(Frame.GetBytes(requestWords).ToList()).Concat(new List<byte> { (byte)data.Count }).Concat(data).ToList(),
                    Data = data
                });
                Response.Add(new Frame
                {
                    Message = new List<byte>(8),
                });
                remainWords -= requestWords;
                currentAddress += requestWords;
            }
        }

        public override void SetQueryMessage(uint id)
        {
            StationAddress = id;
            foreach (var frame in Query)
            {
                frame.Message = new List<byte> { (byte)StationAddress, (byte)FunctionCode }.Concat(frame.Information).ToList();
                frame.Message.AddRange(frame.GetCrc16(frame.Message));
            }
        }

        public override ErrorCode UpdateData(int index)
        {
            var result = base.UpdateData(index);
            if (result == ErrorCode.Success)
            {
                Response[index].Data = Response[index].Information.GetRange(0, Response[index].Information.Count);
            }
            return result;
        }

        internal override void StoreResponse(Register reg, int index)
        {
            if ((index < Query.Count) && (index < Response.Count))
            {
                // Bytes 2 to 5 hold the start address and word count in both request and reply;
                // the register map is updated only when they match.
                if (Query[index].Message.GetRange(2, 4).SequenceEqual(Response[index].Message.GetRange(2, 4)))
                {
                    var address = Query[index].Message.GetRange(2, 2);
                    if (BitConverter.IsLittleEndian)
                    {
                        address.Reverse();
                    }
                    // Message[5] is the low byte of the count, which is enough because a frame
                    // holds at most 0x7C words.
                    reg.Write(BitConverter.ToUInt16(address.ToArray(), 0), Query[index].Message[5], Query[index].Data);
                }
            }
        }
    }
}
