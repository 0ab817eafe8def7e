using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SELLEZO.Serial.Modbus;
using SELLEZO.Serial.Modbus.Rtu;
using Xunit;

namespace SELLEZO.Serial.Tests
{
    public class ClientPortsTests
    {
        [Fact]
        public void GetAvailableClientsFindsTheControllerWithItsModelName()
        {
            using (new SimulatedController(11, "--baud 38400 --address 1 --model EQ-SIM-20-BP"))
            using (var ports = new ClientPorts { StationAddressList = new List<uint> { 1 }, ClientsBaudRateList = new List<int> { 38400 } })
            using (var done = new ManualResetEvent(false))
            {
                ReceiveEventArgs result = null;
                ports.GetAvailableReceiveCompleted += (s, e) => { result = e; done.Set(); };
                ports.GetAvailableClients();
                SimulatedController.Wait(done);
                Assert.Equal(ErrorCode.Success, result.ErrorCode);
                var client = (EacClient)ports.SerialPorts.Single().Clients.Single();
                Assert.Equal("EQ-SIM-20-BP", client.ModelName);
                Assert.Equal(EacClient.CommunicationTypes.ParallelIO, client.CommunicationType);
            }
        }
    }
}
