using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SELLEZO.Serial.Modbus;
using SELLEZO.Serial.Modbus.Rtu;
using Xunit;

// Tests that open the COM links in the working directory must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELLEZO.Serial.Tests
{
    /// <summary>
    /// Starts the controller stand-in (stubs/ControllerSim) on COM&lt;port&gt; in the working
    /// directory and stops it on Dispose.
    /// </summary>
    public sealed class SimulatedController : IDisposable
    {
        private readonly Process process;
        public readonly string Link;

        public SimulatedController(int port, string arguments)
        {
            Link = "COM" + port;
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ControllerSim.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port {port} {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Directory.GetCurrentDirectory(),
            });
            var ready = process.StandardOutput.ReadLine();
            Assert.True(ready != null && ready.StartsWith(Link + " ready"), ready);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            File.Delete(Link);
        }

        /// <summary>Searches the ports' addresses and rates and returns the one port found.</summary>
        public static ClientPort Find(ClientPorts ports)
        {
            using (var done = new ManualResetEvent(false))
            {
                ReceiveHandler completed = (s, e) => done.Set();
                ports.GetAvailableReceiveCompleted += completed;
                ports.GetAvailableClients();
                Wait(done);
                ports.GetAvailableReceiveCompleted -= completed;
                return Assert.Single(ports.SerialPorts);
            }
        }

        /// <summary>The Modbus RTU CRC-16 (start 0xFFFF, polynomial 0xA001), low byte first, appended to the bytes.</summary>
        public static List<byte> WithCrc(params byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
            }
            return bytes.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToList();
        }

        /// <summary>Waits until the handle is set, failing the test after the bound.</summary>
        public static void Wait(WaitHandle handle, int ms = 30000)
        {
            Assert.True(handle.WaitOne(ms), "timed out");
        }
    }
}
