// Example for SELLEZO.Serial: finds the controllers on the COM ports, reads a few registers of
// the first one and prints its alarm log.
// Usage: SerialExample [station addresses, e.g. 1,2,3] [baud rates, e.g. 9600,57600]
using System;
using System.Linq;
using System.Threading;
using SELLEZO.Serial.Modbus;
using SELLEZO.Serial.Modbus.Rtu;

namespace SerialExample
{
    internal static class Program
    {
        /// <summary>
        /// Returns 0 after the reads and 1 when the search ends with an error. A bad argument
        /// throws FormatException instead.
        /// </summary>
        private static int Main(string[] args)
        {
            // A comma list such as "1,2,3" becomes 1, 2 and 3. Without an argument only address 1
            // is searched, at 38400 baud by default (next line).
            var addresses = (args.Length > 0 ? args[0] : "1").Split(',').Select(uint.Parse).ToList();
            var rates = (args.Length > 1 ? args[1] : "38400").Split(',').Select(int.Parse).ToList();
            // The using block disposes ports on every exit, including the early return of 1.
            using (var ports = new ClientPorts { StationAddressList = addresses, ClientsBaudRateList = rates })
            {
                Console.WriteLine("Searching addresses {0} at {1} baud ...", string.Join(",", addresses), string.Join(",", rates));
                // The handler is added before GetAvailableClients, so a completion raised during
                // that call is not missed; Wait then blocks for up to 60 s.
                var found = Wait<ReceiveEventArgs>(done => { ports.GetAvailableReceiveCompleted += (s, e) => done(e); ports.GetAvailableClients(); });
                if (found.ErrorCode != ErrorCode.Success)
                {
                    Console.WriteLine("No controller found: {0}", found.ErrorCode);
                    return 1;
                }
                // Clients from all ports are ordered by port number and then by address, so
                // clients[0] is the lowest address on the lowest-numbered port. Cast throws if a
                // found client is not an EacClient.
                var clients = ports.SerialPorts.SelectMany(p => p.Clients).Cast<EacClient>().OrderBy(c => c.Parent.PortNo).ThenBy(c => c.StationAddress).ToList();
                foreach (var client in clients)
                {
                    Console.WriteLine("Found {0} address {1} at {2} baud: {3} ({4})", client.Parent.PortName, client.StationAddress, client.BaudRate, client.ModelName, client.CommunicationType);
                }

                // The result is cast to EacClient to reach Register, UpdateLogInfo and
                // AlarmLogDataList.
                var first = (EacClient)ports.ActivateController(new ClientData(clients[0].Parent, clients[0].StationAddress));
                var read = MessageFrame.New(FunctionCode.ReadMultipleRegisters);
                // Asks for four registers from address 0, matching words 0 to 3 printed below.
                read.SetQueryInformation(0, 4);
                var result = Wait<ReceiveEventArgs>(done => first.SendMessages(new MessageFrames(-1, (s, e) => done(e)) { read }));
                // Each word is read from the client's Register after the reply and printed as four
                // hex digits, so 0x0102 shows as 0102.
                Console.WriteLine("Registers 0-3 of address {0}: {1} ({2})", first.StationAddress,
                    string.Join(" ", Enumerable.Range(0, 4).Select(i => first.Register.ReadWord((uint)i).ToString("X4"))), result.ErrorCode);

                // Runs only after the register read has completed, because each Wait blocks until
                // its callback runs.
                result = Wait<ReceiveEventArgs>(done => first.UpdateLogInfo((s, e) => done(e)));
                var log = first.AlarmLogDataList;
                // When LogInfoData is null, the ?. operator prints empty fields instead of
                // throwing.
                Console.WriteLine("Alarm log ({0}): {1} alarms, {2} h operating, {3} I/O operations", result.ErrorCode,
                    log.LogInfoData?.AlarmDataCount, log.LogInfoData?.TotalOperatingHour, log.LogInfoData?.TotalIOCount);
                // Alarms print in order of No, whatever order the list holds them in.
                foreach (var alarm in log.OrderBy(a => a.No))
                {
                    Console.WriteLine("  No {0} {1} alarm {2} time {3} position {4} speed {5} torque {6} input {7} power {8} temperature {9}",
                        alarm.No, alarm.FormattedAddress, Trim(alarm.FormattedAlarmNo), Trim(alarm.FormattedOperatingTime), Trim(alarm.FormattedPosition),
                        Trim(alarm.FormattedSpeed), Trim(alarm.FormattedTorque), alarm.FormattedInput, Trim(alarm.FormattedPowerSupply), Trim(alarm.FormattedTemperature));
                }
                ports.ClosePorts();
                Console.WriteLine("Ports closed.");
                return 0;
            }
        }

        /// <summary>The Formatted* texts are padded with '#' for sorting.</summary>
        private static string Trim(string text) => text?.TrimStart('#');

        /// <summary>Starts an asynchronous call and waits for the value its completion hands on.</summary>
        private static T Wait<T>(Action<Action<T>> start)
        {
            using (var done = new ManualResetEvent(false))
            {
                T value = default(T);
                // The lambda captures value, so whatever the callback assigns is returned after
                // the event is set.
                start(v => { value = v; done.Set(); });
                // After 60 000 ms with no callback, the TimeoutException ends the program.
                if (!done.WaitOne(60000))
                {
                    throw new TimeoutException("No answer within 60 s");
                }
                return value;
            }
        }
    }
}
