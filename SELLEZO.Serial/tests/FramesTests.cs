/*
 * Exercises the Modbus RTU message path. Frames are built with MessageFrame.New and
 * SetQueryInformation and sent through a client or a port. Their replies are checked, then stored
 * into the client's Register and Coils, and the owning MessageFrames group's completion handler
 * receives the result. Send wraps the asynchronous SendMessages call and waits for it. Other tests
 * cover SyncDeliverMessage, DeliverMessage and MonitorDeliverMessage, reply checks controlled by
 * ErrorCodeMask, reply timeouts, and cyclic polling that runs only for active, online clients.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SELLEZO.Serial.Modbus;
using SELLEZO.Serial.Modbus.Rtu;
using Xunit;

namespace SELLEZO.Serial.Tests
{
    public class FramesTests
    {
        static ClientPorts NewPorts(params uint[] addresses)
        {
            return new ClientPorts { StationAddressList = addresses.ToList(), ClientsBaudRateList = new List<int> { 38400 } };
        }

        /// <summary>
        /// Creates a frame for the function code and lets the caller set its query before returning
        /// it.
        /// </summary>
        static MessageFrame Frame(FunctionCode code, System.Action<MessageFrame> query)
        {
            var frame = MessageFrame.New(code);
            query(frame);
            return frame;
        }

        /// <summary>Sends through Client.SendMessages and returns the completed handler's result.</summary>
        static ReceiveEventArgs Send(System.Func<MessageFrames, bool> send, params MessageFrame[] frames)
        {
            using (var done = new ManualResetEvent(false))
            {
                ReceiveEventArgs result = null;
                var messages = new MessageFrames(-1, (s, e) => { result = e; done.Set(); });
                messages.AddRange(frames);
                Assert.True(send(messages));
                Assert.False(send(messages));
                SimulatedController.Wait(done);
                return result;
            }
        }

        [Fact]
        public void SendMessagesWritesAndReadsEveryFrameKind()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1"))
            using (var ports = NewPorts(1))
            {
                var client = SimulatedController.Find(ports).Clients.Single();
                // 260 bytes make 130 registers, each byte being i*3 truncated to a byte. The
                // stream starts 0,3,6,9, so word 0x1000 is 0x0003, word 0x1001 is 0x0609 and the
                // double word at 0x1000 is 0x00030609.
                var words = Enumerable.Range(0, 260).Select(i => (byte)(i * 3)).ToList();
                var read = Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(0x1000, 130));
                var result = Send(client.SendMessages,
                    Frame(FunctionCode.WriteMultipleRegisters, f => f.SetQueryInformation(0x1000, 130, words)),
                    read,
                    Frame(FunctionCode.WriteCoil, f => f.SetQueryInformation(3, true)),
                    Frame(FunctionCode.ForceMultipleCoils, f => f.SetQueryInformation(8, 3, new List<bool> { true, false, true })),
                    Frame(FunctionCode.ReadCoils, f => f.SetQueryInformation(0, 16)),
                    Frame(FunctionCode.ReadInputDiscretes, f => f.SetQueryInformation(0, 16)),
                    Frame(FunctionCode.Diagnostics, f => f.SetQueryInformation(new List<byte> { 0x12, 0x34 })));

                Assert.Equal(ErrorCode.Success, result.ErrorCode);
                // A 130-register read is split into two queries. Reading 4 bytes at offset 248 of
                // its received data, near the end of the 260 bytes, shows that the split reply
                // lines up with what was written.
                Assert.Equal(2, read.Query.Count);
                Assert.Equal(words, client.Register.Read(0x1000, 130));
                Assert.Equal(0x0003, client.Register.ReadWord(0x1000));
                Assert.Equal(0x00030609L, client.Register.ReadDWord(0x1000));
                Assert.Equal(new byte[] { 0x06, 0x09 }, new[] { client.Register.ReadHiByte(0x1001), client.Register.ReadLoByte(0x1001) });
                // GetReceivedData's first argument picks the frame within the group: 1 is the read
                // and 6 is the diagnostics frame, whose reply echoes 0x12, 0x34.
                Assert.Equal(new List<byte> { 0x00, 0x03, 0x06 }, result.MessageList.GetReceivedData(1, 0, 3));
                Assert.Equal(words.GetRange(248, 4), result.MessageList.GetReceivedData(1, 248, 4));
                Assert.Equal(new List<byte> { 0x12, 0x34 }, result.MessageList.GetReceivedData(6, 0, 2));
                var coils = client.Coils.ReadOutData(0, 16);
                // Coil 3 comes from WriteCoil; coils 8 and 10 come from forcing three coils at 8
                // with true, false, true.
                Assert.Equal(new[] { 3, 8, 10 }, Enumerable.Range(0, 16).Where(i => coils[i]));
                var inputs = client.Coils.ReadInData(0, 16);
                // The expected input bits are those where (i*7+1) % 3 == 0. For example, i = 2
                // gives 15, which is set, and i = 1 gives 8, which is clear.
                Assert.Equal(Enumerable.Range(0, 16).Where(i => (i * 7 + 1) % 3 == 0), Enumerable.Range(0, 16).Where(i => inputs[i]));
            }
        }

        [Fact]
        public void ForceMultipleCoilsStoresTheStatesItSent()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1"))
            using (var ports = NewPorts(1))
            {
                var client = SimulatedController.Find(ports).Clients.Single();
                var result = Send(client.SendMessages, Frame(FunctionCode.ForceMultipleCoils, f => f.SetQueryInformation(0, 3, new List<bool> { true, false, true })));
                Assert.Equal(ErrorCode.Success, result.ErrorCode);
                Assert.Equal(new[] { true, false, true }, client.Coils.ReadOutData(0, 3));
                Assert.Equal(ErrorCode.Success, Send(client.SendMessages, Frame(FunctionCode.WriteCoil, f => f.SetQueryInformation(5, true))).ErrorCode);
                Assert.True(client.Coils.ReadOutData(5, 1)[0]);
                // 300 coils pack into 38 bytes (300/8 = 37.5, rounded up). This frame is only
                // built, not sent.
                var many = Frame(FunctionCode.ForceMultipleCoils, f => f.SetQueryInformation(0, 0, Enumerable.Repeat(true, 300).ToList()));
                Assert.Equal(38, many.Query[0].Data.Count);
            }
        }

        [Fact]
        public void CoilsWriteOnlyTheRequestedBits()
        {
            var coils = new SELLEZO.Serial.Data.Coils();
            coils.WriteOutData(19, true);
            // The byte 0x05 is 0b101, so coils 16..18 become true, false, true. Coil 19, set
            // earlier, lies outside the count of 3 and stays true.
            coils.WriteOutDatas(16, 3, new List<byte> { 0x05 });
            Assert.Equal(new[] { true, false, true, true }, coils.ReadOutData(16, 4));
            // Three values are given for a count of 2, so only coils 20 and 21 change and coil 22
            // stays false.
            coils.WriteOutDatas(20, 2, new List<bool> { true, true, true });
            Assert.Equal(new[] { true, true, false }, coils.ReadOutData(20, 3));
        }

        [Fact]
        public void SyncDeliverDeliverAndMonitorReachTheController()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1"))
            using (var ports = NewPorts(1))
            {
                var client = SimulatedController.Find(ports).Clients.Single();
                var write = Frame(FunctionCode.WriteMultipleRegisters, f => f.SetQueryInformation(0x2000, 2, new List<byte> { 1, 2, 3, 4 }));
                // SyncDeliverMessage returns the error code directly. The register stores the
                // bytes high byte first, so 1, 2 becomes word 0x0102.
                Assert.Equal(ErrorCode.Success, client.SyncDeliverMessage(new MessageFrames(write)));
                Assert.Equal(0x0102, client.Register.ReadWord(0x2000));

                var read = Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(0x2000, 2));
                // On the deliver paths the request bytes for station 1 are built with
                // SetQueryMessage before sending, which the SendMessages path above did not do.
                read.SetQueryMessage(1);
                Assert.Equal(ErrorCode.Success, client.DeliverMessage(read).Result);
                Assert.Equal(new List<byte> { 1, 2, 3, 4 }, read.Response[0].Data);

                var monitor = Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(0x2000, 2));
                monitor.SetQueryMessage(1);
                Assert.Equal(ErrorCode.Success, client.MonitorDeliverMessage(new MessageFrames(monitor)));
                // The monitor path keeps the raw reply: address 1, function 3, byte count 4, the
                // four data bytes, then the CRC.
                Assert.Equal(SimulatedController.WithCrc(1, 3, 4, 1, 2, 3, 4), monitor.Response[0].Message);
            }
        }

        [Fact]
        public void PortSendMessagesReachesEachActiveController()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1,2"))
            using (var ports = NewPorts(1, 2))
            {
                var port = SimulatedController.Find(ports);
                // With no argument, ActivateControllers makes both clients active, so the port's
                // SendMessages reaches each of them.
                ports.ActivateControllers();
                var result = Send(port.SendMessages, Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(0, 4)));
                Assert.Equal(ErrorCode.Success, result.ErrorCode);
                foreach (var client in port.Clients)
                {
                    // Word 3 holds the station address in the high byte and 3 in the low byte,
                    // e.g. 0x0203 for station 2.
                    Assert.Equal((int)client.StationAddress << 8 | 3, client.Register.ReadWord(3));
                }
            }
        }

        [Fact]
        public void RepliesAreCheckedForChecksumExceptionAndAddressUnlessMasked()
        {
            var frame = Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(0, 1));
            frame.SetQueryMessage(1);
            // Sets the mask and the reply on query 0, then returns the error code that UpdateData
            // derives from them.
            ErrorCode Check(List<byte> reply, ulong mask = 0)
            {
                frame.ErrorCodeMask = mask;
                frame.Response[0].Message = reply;
                return frame.UpdateData(0);
            }
            var good = SimulatedController.WithCrc(1, 3, 2, 0x12, 0x34);
            // The reply is address, function, count and two data bytes, then two CRC bytes. This
            // inverts byte 6, the last CRC byte.
            var badCrc = good.Take(6).Concat(new byte[] { (byte)(good[6] ^ 0xFF) }).ToList();
            Assert.Equal(ErrorCode.Success, Check(good));
            Assert.Equal(new List<byte> { 0x12, 0x34 }, frame.Response[0].Data);
            Assert.Equal(ErrorCode.ChecksumError, Check(badCrc));
            // 0x83 is function 3 with its high bit set, a Modbus exception reply; here exception
            // code 2 maps to IllegalArgumentError.
            Assert.Equal(ErrorCode.IllegalArgumentError, Check(SimulatedController.WithCrc(1, 0x83, 2)));
            Assert.Equal(ErrorCode.IllegalAddressResponse, Check(SimulatedController.WithCrc(2, 3, 2, 0x12, 0x34)));
            // The cases show which mask values let each failure pass: 0x81 lets the checksum error
            // through, 0x01 the exception, and 0x22 the address mismatch.
            Assert.Equal(ErrorCode.Success, Check(badCrc, 0x81));
            Assert.Equal(ErrorCode.Success, Check(SimulatedController.WithCrc(1, 0x83, 2), 0x01));
            Assert.Equal(ErrorCode.Success, Check(SimulatedController.WithCrc(2, 3, 2, 0x12, 0x34), 0x22));

            // A read split in two reports the first reply that fails.
            var split = Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(0, 130));
            split.SetQueryMessage(1);
            split.Response[0].Message = badCrc;
            split.Response[1].Message = good;
            // Reply 0 fails its checksum and reply 1 is good, so UpdateDatas returns ChecksumError
            // from the first.
            Assert.Equal(ErrorCode.ChecksumError, split.UpdateDatas());
        }

        [Fact]
        public void NoReplyTimesOutAfterEveryAttempt()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1"))
            using (var ports = NewPorts(1))
            {
                var port = SimulatedController.Find(ports);
                var absent = new EacClient(port) { StationAddress = 9 };
                var frame = Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(0, 1));
                // SendCount 3 gives three attempts at station 9, where nothing answers. The call
                // must end with ReplyTimeoutError after at least 290 ms.
                frame.SendCount = 3;
                frame.SetQueryMessage(9);
                var watch = Stopwatch.StartNew();
                Assert.Equal(ErrorCode.ReplyTimeoutError, absent.DeliverMessage(frame).Result);
                Assert.True(watch.ElapsedMilliseconds >= 290, watch.ElapsedMilliseconds.ToString());

                // A reply shorter than expected stops 100 ms after its last byte, on both paths.
                var client = port.Clients.Single();
                var shortReply = Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(0, 1));
                shortReply.SendCount = 1;
                // A one-register read gets a 7-byte reply, but capacity 20 expects more bytes. The
                // read therefore ends on the gap after the last byte, and both delivery paths
                // together must finish within one second.
                shortReply.Response[0].MessageCapacity = 20;
                shortReply.SetQueryMessage(1);
                watch.Restart();
                Assert.Equal(ErrorCode.ReplyTimeoutError, client.DeliverMessage(shortReply).Result);
                Assert.Equal(ErrorCode.ReplyTimeoutError, client.SyncDeliverMessage(new MessageFrames(shortReply)));
                Assert.True(watch.ElapsedMilliseconds < 1000, watch.ElapsedMilliseconds.ToString());
            }
        }

        [Fact]
        public void CyclicPollingSendsTheGroupsInTurnForActiveOnlineClients()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1,2"))
            using (var ports = NewPorts(1, 2))
            {
                var log = new ClientPortsTests.LogForm();
                var cyclicLogs = 0;
                ports.LogForm = log;
                var port = SimulatedController.Find(ports);
                var polled = new List<int>();
                var results = new List<ErrorCode>();
                // Each group holds a read of one register at address, plus a handler that records
                // its group number and error code under a lock on polled.
                MessageFrames Group(int number, ushort address) => new MessageFrames(-1, (s, e) => { lock (polled) { polled.Add(number); results.Add(e.ErrorCode); } })
                    { Frame(FunctionCode.ReadMultipleRegisters, f => f.SetQueryInformation(address, 1)) };
                var active = ports.ActivateController(new ClientData(port, 1));
                var inactive = port.Clients.Single(c => c != active);
                // Group 9 belongs to the inactive client, whose cyclic timer is never enabled, so
                // the first four entries hold only 0 and 1.
                inactive.CyclicMessageFrames = new MessageFramesList { Group(9, 0) };
                active.GetCyclicLog += (s, e) => Interlocked.Increment(ref cyclicLogs);
                active.CyclicMessageFrames = new MessageFramesList { Group(0, 0), Group(1, 1) };
                active.EnableCyclicTimer(true);
                // The groups are sent in turn, which makes the first four completions 0, 1, 0, 1.
                Assert.True(SpinWait.SpinUntil(() => { lock (polled) return polled.Count >= 4; }, 10000));
                active.EnableCyclicTimer(false);
                // The first 700 ms let any poll in flight finish before the snapshot; the second
                // 700 ms must add nothing.
                Thread.Sleep(700);
                int stopped;
                lock (polled) stopped = polled.Count;
                Thread.Sleep(700);
                lock (polled)
                {
                    Assert.Equal(stopped, polled.Count);
                    Assert.Equal(new[] { 0, 1, 0, 1 }, polled.Take(4));
                    Assert.All(results, r => Assert.Equal(ErrorCode.Success, r));
                }
                // Each completed poll also raised GetCyclicLog and reached the log form's
                // SetCyclicDatas, so all three counts match.
                Assert.Equal(stopped, cyclicLogs);
                Assert.Equal(stopped, log.CyclicLogs.Count);
                // Group 1 read register 1 of station 1, giving 0x0101.
                Assert.Equal(0x0101, active.Register.ReadWord(1));

                // Even with its timer enabled, an offline client sends nothing.
                active.IsOffline = true;
                active.EnableCyclicTimer(true);
                Thread.Sleep(700);
                lock (polled) Assert.Equal(stopped, polled.Count);

                // Disposing the port stops its polling.
                active.IsOffline = false;
                // Back online with the timer still enabled, polling resumes, and disposing the
                // port must then stop it.
                Assert.True(SpinWait.SpinUntil(() => { lock (polled) return polled.Count > stopped; }, 10000));
                port.Dispose();
                // 400 ms lets a poll in flight finish; after that, the count must hold for another
                // 700 ms.
                Thread.Sleep(400);
                lock (polled) stopped = polled.Count;
                Thread.Sleep(700);
                lock (polled) Assert.Equal(stopped, polled.Count);
            }
        }
    }
}
