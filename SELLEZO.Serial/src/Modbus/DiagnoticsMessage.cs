/*
 * Builds a Modbus Diagnostics request that puts two zero bytes ahead of the caller's data and
 * frames it with the station address, function code and CRC. On reply, it strips those two bytes
 * and checks the CRC. SetQueryInformation must run before SetQueryMessage, which frames every
 * query that was added.
 */
using System.Collections.Generic;
using System.Linq;

namespace SELLEZO.Serial.Modbus
{
    /// <summary>
    /// 診断情報メッセージ
    /// </summary>
    public class DiagnoticsMessage : MessageFrame
    {
        public override void SetQueryInformation(List<byte> data)
        {
            FunctionCode = FunctionCode.Diagnostics;
            // Each call adds one query and one reply slot, so reply index 0 pairs with the first
            // query.
            Query.Add(new Frame
            {
                FunctionCode = (byte)FunctionCode,
                Information = new List<byte> { 0x00, 0x00 }.Concat(data).ToList(),
                Data = data
            });
            Response.Add(new Frame
            {
                Message = new List<byte>(8),
            });
        }

        public override void SetQueryMessage(uint id)
        {
            StationAddress = id;
            foreach (var frame in Query)
            {
                frame.Message = new List<byte> { (byte)StationAddress, (byte)FunctionCode }.Concat(frame.Information).ToList();
                // The CRC covers the address, function code and information bytes, and is appended
                // last.
                frame.Message.AddRange(frame.GetCrc16(frame.Message));
            }
        }

        public override ErrorCode UpdateData(int index)
        {
            var result = base.UpdateData(index);
            // Drops the two sub-function bytes of the reply and keeps the echoed data.
            Response[index].Data = Response[index].Information.Skip(2).ToList();
            // チェックサムのバリデーションチェック
            if (!Response[index].ErrorCheck.SequenceEqual(Response[index].Message.GetRange(Response[index].Message.Count - 2, 2)))
            {
                result = ErrorCode.ChecksumError;
            }
            return result;
        }
    }
}
