/*
 * Runs ClientPorts against a SimulatedController on port 4. GetAvailableClients probes every
 * listed station address at every listed baud rate, raises one progress event per probe and a
 * single completion, and keeps ports that answered in SerialPorts with their clients. The later
 * tests reprobe one client, reload it through ClientPort.ReloadClient, switch the active client,
 * log through ILogForm, and close or dispose the ports. Search wraps the event wiring and the wait
 * for completion. LogForm records each ILogForm call and is also used by FramesTests.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using SELLEZO.Serial.Modbus;
using SELLEZO.Serial.Modbus.Rtu;
using Xunit;

namespace SELLEZO.Serial.Tests
{
    public class ClientPortsTests
    {
        /// <summary>
        /// Records the ILogForm calls instead of showing anything. SetLogDatas stores each event
        /// together with the Client value set at that moment, so a test can tell which client a log
        /// entry belonged to. Each list is written under a lock on itself.
        /// </summary>
        public class LogForm : ILogForm
        {
            public readonly List<ReceiveEventArgs> Logs = new List<ReceiveEventArgs>();
            public readonly List<Client> Clients = new List<Client>();
            public readonly List<ReceiveEventArgs> CyclicLogs = new List<ReceiveEventArgs>();
            public int Shown;
            public Client Client { get; set; }
            public bool Visible { get; set; }
            public void ShowWindow() => Shown++;
            public void SetLogDatas(ReceiveEventArgs e) { lock (Logs) { Logs.Add(e); Clients.Add(Client); } }
            public void SetCyclicDatas(ReceiveEventArgs e) { lock (CyclicLogs) CyclicLogs.Add(e); }
            public void Show() => Visible = true;
            public void Hide() => Visible = false;
        }

        /// <summary>Runs a search and returns its one completion, with the progress values seen.</summary>
        static int max;

        /// <summary>
        /// Subscribes to the completion and progress events, then starts the search, by default
        /// with GetAvailableClients() and otherwise with the start action. It waits for the
        /// completion signal, then sleeps 200 ms so that any second completion would also be
        /// counted before the handlers are removed; the assertion demands exactly one completion.
        /// Progress values are collected under a lock, and the static max keeps the Max of the last
        /// progress event.
        /// </summary>
        static ReceiveEventArgs Search(ClientPorts ports, List<int> progress, System.Action<ClientPorts> start = null)
        {
            using (var done = new ManualResetEvent(false))
            {
                ReceiveEventArgs result = null;
                int completions = 0;
                ReceiveHandler onCompleted = (s, e) => { result = e; Interlocked.Increment(ref completions); done.Set(); };
                ReceiveHandler onProgress = (s, e) => { lock (progress) progress.Add(e.Value); max = e.Max; };
                ports.GetAvailableReceiveCompleted += onCompleted;
                ports.GetAvailableReceiveProgress += onProgress;
                (start ?? (p => p.GetAvailableClients()))(ports);
                SimulatedController.Wait(done);
                Thread.Sleep(200);
                ports.GetAvailableReceiveCompleted -= onCompleted;
                ports.GetAvailableReceiveProgress -= onProgress;
                Assert.Equal(1, completions);
                return result;
            }
        }

        static ClientPorts NewPorts(List<uint> addresses, List<int> rates)
        {
            return new ClientPorts { StationAddressList = addresses, ClientsBaudRateList = rates };
        }

        [Fact]
        public void GetAvailableClientsFindsEachControllerWithItsModelAndRate()
        {
            // Three addresses at two rates make 6 probes, so the reported Max, the highest
            // progress value and the number of progress events are all 6. The simulator answers
            // only at 57600 and only on addresses 1 and 3.
            using (new SimulatedController(4, "--baud 57600 --address 1,3 --model EQ-SIM-20-BP"))
            using (var ports = NewPorts(new List<uint> { 1, 2, 3 }, new List<int> { 9600, 57600 }))
            {
                var progress = new List<int>();
                var result = Search(ports, progress);
                Assert.Equal(ErrorCode.Success, result.ErrorCode);
                Assert.Equal(6, max);
                Assert.Equal(6, progress.Max());
                Assert.Equal(6, progress.Count);
                // Both found clients sit under one port, numbered 4 like the simulator's.
                var port = ports.SerialPorts.Single();
                Assert.Equal(4u, port.PortNo);
                var clients = port.Clients.Cast<EacClient>().OrderBy(c => c.StationAddress).ToList();
                Assert.Equal(new uint[] { 1, 3 }, clients.Select(c => c.StationAddress));
                Assert.All(clients, c =>
                {
                    Assert.Equal("EQ-SIM-20-BP", c.ModelName);
                    // A model name ending in BP maps to ParallelIO, the same mapping that
                    // EacClientTests checks.
                    Assert.Equal(EacClient.CommunicationTypes.ParallelIO, c.CommunicationType);
                    Assert.Equal(57600, c.BaudRate);
                });
            }
        }

        [Fact]
        public void GetAvailableClientsHandsTheLineSettingsToThePorts()
        {
            using (new SimulatedController(4, "--baud 19200 --parity Even --stopbits Two --address 2"))
            using (var ports = NewPorts(new List<uint> { 2 }, new List<int> { 19200 }))
            {
                // Prity is the property's own name. The parity and stop bits set before the search
                // must reach the ClientPort that the search creates, together with 8 data bits.
                ports.Prity = Parity.Even;
                ports.StopBits = StopBits.Two;
                Assert.Equal(ErrorCode.Success, Search(ports, new List<int>()).ErrorCode);
                var port = ports.SerialPorts.Single();
                Assert.Equal(new object[] { Parity.Even, StopBits.Two, 8 }, new object[] { port.Parity, port.StopBits, port.DataBits });
                Assert.Equal(2u, port.Clients.Single().StationAddress);
            }
        }

        [Fact]
        public void GetAvailableClientsReportsPortNotAvailWithoutPortsOrAnswers()
        {
            // No simulator runs here. The result is read straight after the call with no wait, so
            // PortNotAvail must already have been raised before GetAvailableClients returns;
            // otherwise result is null and the assertion fails.
            using (var ports = NewPorts(new List<uint> { 1 }, new List<int> { 9600 }))
            {
                ReceiveEventArgs result = null;
                ports.GetAvailableReceiveCompleted += (s, e) => result = e;
                ports.GetAvailableClients();
                Assert.Equal(ErrorCode.PortNotAvail, result?.ErrorCode);
            }
            // A simulator answers only at address 1, so probing address 2 at one rate gives a
            // single progress step of 1 and keeps no port.
            using (new SimulatedController(4, "--baud 57600 --address 1"))
            using (var ports = NewPorts(new List<uint> { 2 }, new List<int> { 57600 }))
            {
                var progress = new List<int>();
                Assert.Equal(ErrorCode.PortNotAvail, Search(ports, progress).ErrorCode);
                Assert.Equal(new[] { 1 }, progress);
                Assert.Empty(ports.SerialPorts);
            }
        }

        [Fact]
        public void ReprobingAClientFindsItAgainAndReloadReadsItAfresh()
        {
            using (new SimulatedController(4, "--baud 115200 --address 5"))
            using (var ports = NewPorts(new List<uint> { 5 }, new List<int> { 9600, 115200 }))
            {
                Assert.Equal(ErrorCode.Success, Search(ports, new List<int>()).ErrorCode);
                var client = ports.SerialPorts.Single().Clients.Single();
                var progress = new List<int>();
                // Passing the found client reprobes only that client, so there is one progress
                // step even though two rates are listed. The port found afterwards is the same
                // object the old client points to as its Parent.
                Assert.Equal(ErrorCode.Success, Search(ports, progress, p => p.GetAvailableClients(client)).ErrorCode);
                Assert.Equal(new[] { 1 }, progress);
                var port = ports.SerialPorts.Single();
                Assert.Same(client.Parent, port);
                var again = port.Clients.Single();
                Assert.Equal(new object[] { 5u, 115200 }, new object[] { again.StationAddress, again.BaudRate });

                // The old Register object is kept so the test can show that ReloadClient replaces
                // it instead of filling it in place.
                var register = again.Register;
                ReceiveEventArgs reloaded = null;
                using (var done = new ManualResetEvent(false))
                {
                    port.ReceiveCompleted += (s, e) => { reloaded = e; done.Set(); };
                    port.ReloadClient(again);
                    SimulatedController.Wait(done);
                }
                Assert.Equal(ErrorCode.Success, reloaded.ErrorCode);
                Assert.True(again.IsActive);
                Assert.NotSame(register, again.Register);
                // 5 * 0x100 + 1 is 0x0501: the station address 5 in the high byte and the register
                // number 1 in the low byte. This is the same pattern that FramesTests checks for
                // word 3.
                Assert.Equal(5 * 0x100 + 1, again.Register.ReadWord(1));
            }
        }

        [Fact]
        public void ActivateLogAndClose()
        {
            using (new SimulatedController(4, "--baud 38400 --address 1,2"))
            {
                // The ports object is not in a using block because its Dispose is exercised at the
                // end of the test.
                var ports = NewPorts(new List<uint> { 1, 2, 3 }, new List<int> { 9600, 38400 });
                var log = new LogForm();
                ports.LogForm = log;
                Search(ports, new List<int>());
                var port = ports.SerialPorts.Single();
                Assert.True(port.IsOpen);
                Assert.NotEmpty(log.Logs);
                // No client is set on the log form during the search, so every entry logged then
                // is paired with null.
                Assert.All(log.Clients, Assert.Null);

                var second = ports.ActivateController(new ClientData(port, 2));
                Assert.Equal(2u, second.StationAddress);
                Assert.True(second.IsActive);
                Assert.Same(second, ports.ActiveClients);
                // No controller exists at address 3, so activating it returns null.
                Assert.Null(ports.ActivateController(new ClientData(port, 3)));
                int logged = log.Logs.Count;
                using (var done = new ManualResetEvent(false))
                {
                    port.ReceiveCompleted += (s, e) => done.Set();
                    port.ReloadClient(second);
                    SimulatedController.Wait(done);
                }
                Thread.Sleep(100);
                Assert.True(log.Logs.Count > logged);
                Assert.All(log.Clients.Skip(logged), c => Assert.Same(second, c));
                ports.ShowLogForm();
                Assert.Equal(1, log.Shown);
                // ActivateControllers(true) marks every client on the port active, and false
                // leaves no active client.
                ports.ActivateControllers(true);
                Assert.All(port.Clients, c => Assert.True(c.IsActive));
                ports.ActivateControllers(false);
                Assert.Null(ports.ActiveClients);

                // ClosePorts both closes the port and removes it. A second search then finds it
                // again, and Dispose has the same effect on the port list.
                ports.ClosePorts();
                Assert.False(port.IsOpen);
                Assert.Empty(ports.SerialPorts);

                Search(ports, new List<int>());
                port = ports.SerialPorts.Single();
                ports.Dispose();
                Assert.False(port.IsOpen);
                Assert.Empty(ports.SerialPorts);
            }
        }
    }
}
