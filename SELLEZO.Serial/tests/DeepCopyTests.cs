/*
 * Checks that DeepCopy and Clone produce copies that share no changeable state with their source:
 * a Register's bytes, the items of MessageFrames and MessageFramesList, and an EacClient's
 * register, coils, alarm log and station address. Each test changes the copy, or the source, and
 * asserts that the other side is unchanged. Two references stay shared by design of the asserts:
 * the group's completion handler and the client's parent port.
 */
using System.Collections.Generic;
using System.Linq;
using SELLEZO.Serial.Data;
using SELLEZO.Serial.Modbus;
using SELLEZO.Serial.Modbus.Rtu;
using Xunit;

namespace SELLEZO.Serial.Tests
{
    public class DeepCopyTests
    {
        [Fact]
        public void RegisterCopyKeepsItsOwnBytes()
        {
            var register = new Register();
            register.Write(10, 1, new List<byte> { 0x12, 0x34 });
            var copy = register.DeepCopy();
            copy.Write(10, 1, new List<byte> { 0xAB, 0xCD });
            Assert.Equal(0x1234, register.ReadWord(10));
            // ReadWord returns a signed short, so 0xABCD has to be cast unchecked to compare.
            Assert.Equal(unchecked((short)0xABCD), copy.ReadWord(10));
        }

        [Fact]
        public void FrameListCopiesKeepTheirOwnItemsAndHandlers()
        {
            int completed = 0;
            MessageFrame first = new MessageFrame(), second = new MessageFrame();
            var frames = new MessageFrames(-1, (s, e) => completed++) { first, second };
            var copy = (MessageFrames)frames.DeepCopy();
            copy.RemoveAt(0);
            Assert.Equal(new[] { first, second }, frames);
            // The copy still invokes the handler that was passed to the source's constructor, so
            // completed becomes 1.
            copy.OnReceiveCompleted(null, null);
            Assert.Equal(1, completed);

            var lists = new MessageFramesList { frames, copy };
            // Clone of the list of groups is checked the same way: removing from the clone leaves
            // both groups in the original.
            var listCopy = (MessageFramesList)lists.Clone();
            listCopy.RemoveAt(0);
            Assert.Equal(new[] { frames, copy }, lists);
        }

        [Fact]
        public void EacClientCopyHoldsTheSameValuesIndependentlyOnTheSamePort()
        {
            using (var ports = new ClientPorts())
            {
                var port = new ClientPort(ports);
                var client = new EacClient(port) { StationAddress = 3, BaudRate = 57600 };
                // The model name is written as 16 registers (32 bytes) starting at 988, and
                // UpdateModelName then parses it from there.
                client.Register.Write(988, 16, Mac.StringToByteList("EQ-SIM-20-BP", 32));
                client.UpdateModelName();
                client.Coils.WriteOutData(5, true);
                client.AlarmLogDataList.Add(new AlarmLogData { No = 1, AlarmNo = 7 });

                var copy = (EacClient)client.DeepCopy();
                Assert.Equal(new object[] { 3u, 57600, "EQ-SIM-20-BP", EacClient.CommunicationTypes.ParallelIO },
                    new object[] { copy.StationAddress, copy.BaudRate, copy.ModelName, copy.CommunicationType });
                Assert.True(copy.Coils.ReadOutData(5, 1)[0]);
                Assert.Equal(7, copy.AlarmLogDataList.Single().AlarmNo);
                Assert.Same(port, copy.Parent);

                copy.Register.Write(988, 1, new List<byte> { 0x58, 0x58 });
                copy.Coils.WriteOutData(5, false);
                copy.AlarmLogDataList[0].AlarmNo = 9;
                client.AlarmLogDataList.Add(new AlarmLogData { No = 2 });
                copy.StationAddress = 4;
                // Word 988 still holds 'E' and 'Q', high byte first, so the copy's write of
                // 0x58,0x58 did not reach the source.
                Assert.Equal((int)'E' << 8 | 'Q', client.Register.ReadWord(988));
                Assert.True(client.Coils.ReadOutData(5, 1)[0]);
                Assert.Equal(7, client.AlarmLogDataList[0].AlarmNo);
                Assert.Single(copy.AlarmLogDataList);
                Assert.Equal(3u, client.StationAddress);
            }
        }
    }
}
