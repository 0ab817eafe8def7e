using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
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

        /// <summary>Waits until the handle is set, failing the test after the bound.</summary>
        public static void Wait(WaitHandle handle, int ms = 30000)
        {
            Assert.True(handle.WaitOne(ms), "timed out");
        }
    }
}
