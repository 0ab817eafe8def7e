/*
 * Covers how EacClient reads its identity and its alarm log from a controller. UpdateModelName
 * derives the model name, communication type and log-info length from register contents. The
 * search started by SimulatedController.Find performs the same reads against a live simulator.
 * UpdateLogInfo reads the log info and fetches alarm entries only when the alarm count has
 * changed. The last test shows how entries are numbered when the controller holds more alarms than
 * the list keeps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SELLEZO.Serial.Data;
using SELLEZO.Serial.Modbus;
using SELLEZO.Serial.Modbus.Rtu;
using Xunit;

namespace SELLEZO.Serial.Tests
{
    public class EacClientTests
    {
        static ClientPorts NewPorts(uint address)
        {
            return new ClientPorts { StationAddressList = new List<uint> { address }, ClientsBaudRateList = new List<int> { 38400 } };
        }

        /// <summary>
        /// Across these cases, the suffix BP gives ParallelIO, BL gives IOLink, and no suffix gives
        /// None. Only the BP model at version 150 gets the short NoMaintenance log info; the same
        /// model at 200 and the others at 150 get Maintenance.
        /// </summary>
        [Theory]
        [InlineData("EQ-SIM-20-BP", 150, EacClient.CommunicationTypes.ParallelIO, EacClient.LogInfoLengthTypes.NoMaintenance)]
        [InlineData("EQ-SIM-20-BP", 200, EacClient.CommunicationTypes.ParallelIO, EacClient.LogInfoLengthTypes.Maintenance)]
        [InlineData("EQ-SIM-20-BL", 150, EacClient.CommunicationTypes.IOLink, EacClient.LogInfoLengthTypes.Maintenance)]
        [InlineData("EQ-SIM-20", 150, EacClient.CommunicationTypes.None, EacClient.LogInfoLengthTypes.Maintenance)]
        public void UpdateModelNameReadsNameTypeAndLogInfoLength(string model, int version, EacClient.CommunicationTypes type, EacClient.LogInfoLengthTypes length)
        {
            // A null port is passed because only register contents are read here.
            var client = new EacClient(null);
            client.Register.Write(988, 16, Mac.StringToByteList(model, 32));
            client.Register.Write(0x900C, 1, Mac.IntToBytes<ushort>(version));
            client.UpdateModelName();
            Assert.Equal(new object[] { model, type, length }, new object[] { client.ModelName, client.CommunicationType, client.LogInfoLength });
        }

        [Fact]
        public void SearchReadsTheModelAndTheShortLogInfoOfAnOldParallelIOController()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1 --model EQ-SIM-20-BP --version 150 --alarms 2"))
            using (var ports = NewPorts(1))
            {
                // Find returns the port found by the search. The two alarms are already in
                // AlarmLogDataList without any UpdateLogInfo call, so for this old ParallelIO
                // model the search itself loads the log.
                var client = (EacClient)SimulatedController.Find(ports).Clients.Single();
                Assert.Equal(new object[] { "EQ-SIM-20-BP", EacClient.CommunicationTypes.ParallelIO, EacClient.LogInfoLengthTypes.NoMaintenance },
                    new object[] { client.ModelName, client.CommunicationType, client.LogInfoLength });
                Assert.Equal(2u, client.AlarmLogDataList.LogInfoData.AlarmDataCount);
                Assert.Equal(2, client.AlarmLogDataList.Count);
            }
        }

        /// <summary>
        /// Calls UpdateLogInfo twice in a row; the second handler adds null. After the wait and a
        /// further 200 ms, Assert.Single demands that only the first result arrived, so the second
        /// call must not deliver a result while the first is running.
        /// </summary>
        static ReceiveEventArgs UpdateLogInfo(EacClient client)
        {
            using (var done = new ManualResetEvent(false))
            {
                var results = new List<ReceiveEventArgs>();
                client.UpdateLogInfo((s, e) => { lock (results) results.Add(e); done.Set(); });
                client.UpdateLogInfo((s, e) => { lock (results) results.Add(null); });
                SimulatedController.Wait(done);
                Thread.Sleep(200);
                return Assert.Single(results);
            }
        }

        [Fact]
        public void UpdateLogInfoFetchesTheAlarmLogOnlyWhenTheCountChanged()
        {
            using (new SimulatedController(4, "--baud 38400 --address 3 --model EQ-SIM-20 --alarms 5"))
            using (var ports = NewPorts(3))
            {
                var client = (EacClient)SimulatedController.Find(ports).Clients.Single();
                // For this model the search leaves the alarm list empty, unlike the BP model
                // above.
                Assert.Empty(client.AlarmLogDataList);

                var first = UpdateLogInfo(client);
                Assert.Equal(ErrorCode.Success, first.ErrorCode);
                // The first update sends two messages, one for the log info and one for the alarm
                // entries, because the count moved from nothing stored to 5.
                Assert.Equal(2, first.MessageList.Count);
                var info = client.AlarmLogDataList.LogInfoData;
                Assert.Equal(new object[] { 5u, 0x7850u, 5u, 7u, 3.5, 12345u, 67890u },
                    new object[] { info.AlarmDataCount, info.AlarmNextAddress, info.StartIndex, info.MainteDataCount, info.TotalOperatingHour, info.TotalIOCount, info.TotalTraveledDistance });
                var list = client.AlarmLogDataList;
                // Entries come out with No descending from 5 to 1.
                Assert.Equal(new uint[] { 5, 4, 3, 2, 1 }, list.Select(a => a.No));
                var newest = list.Single(a => a.No == 1);
                // The operating time is 3600*5 + 61*3 = 18183 seconds, which is formatted below as
                // 5h 03m 03s.
                Assert.Equal(new object[] { 0x7840u, 3600u * 5 + 61 * 3, 14, 24, 4, 1, 5000L, 250, 200, 150 },
                    new object[] { newest.Address, newest.OperatingTime, newest.AlarmNo, newest.Torque, newest.IO, newest.PowerSupplyStatus, newest.Position, newest.Speed, newest.PowerSupply, newest.Temperature });
                var second = list.Single(a => a.No == 2);
                Assert.Equal(-4000L, second.Position);
                Assert.Equal("D7840", newest.FormattedAddress);
                // Formatted fields are 16 characters wide and right-aligned with '#' padding.
                // Substring(1) drops the first character of the time string, leaving 15 characters
                // to compare. The input field is instead zero-padded to 4 digits.
                Assert.Equal("#####5h 03m 03s", newest.FormattedOperatingTime.Substring(1));
                Assert.Equal("############5000", newest.FormattedPosition);
                Assert.Equal("###########-4000", second.FormattedPosition);
                Assert.Equal("#############250", newest.FormattedSpeed);
                Assert.Equal("############9.54", newest.FormattedPowerSupply);
                Assert.Equal("0004", newest.FormattedInput);
                Assert.Equal("##############14", newest.FormattedAlarmNo);

                // With the count unchanged, a second update sends only the log-info message and
                // leaves the five entries as they were.
                var again = UpdateLogInfo(client);
                Assert.Equal(ErrorCode.Success, again.ErrorCode);
                Assert.Single(again.MessageList);
                Assert.Equal(5, list.Count);

                foreach (var alarm in list) alarm.Selected = true;
                // ClearSelect clears Selected on every entry.
                list.ClearSelect();
                Assert.All(list, a => Assert.False(a.Selected));
            }
        }

        /// <summary>
        /// 130 alarms against a list limited to 128 entries. StartIndex comes out as 2, so
        /// numbering starts at 2, counts down to 1, then wraps to 128 and 127.
        /// </summary>
        [Fact]
        public void AlarmEntriesAreNumberedFromTheRingPosition()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1 --model EQ-SIM-20 --alarms 130"))
            using (var ports = NewPorts(1))
            {
                var client = (EacClient)SimulatedController.Find(ports).Clients.Single();
                Assert.Equal(ErrorCode.Success, UpdateLogInfo(client).ErrorCode);
                var list = client.AlarmLogDataList;
                Assert.Equal(2u, list.LogInfoData.StartIndex);
                Assert.Equal(128u, list.LimitedAlarmDataCount);
                Assert.Equal(128, list.Count);
                Assert.Equal(new uint[] { 2, 1, 128, 127 }, list.Take(4).Select(a => a.No));
                // Because + binds tighter than &, this is (10 + 129) & 0xFF = 139, the alarm
                // number expected for the second entry.
                Assert.Equal(10 + 129 & 0xFF, list[1].AlarmNo);
            }
        }
    }
}
