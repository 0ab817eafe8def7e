/*
 * Checks MmTimer's one-shot expiry set by SetExpireMs, the refusal of a zero expiry, and periodic
 * Tick events that start and stop with Enabled. Ticks and expiry are observed on other threads, so
 * each test polls from the test thread through WaitFor and counts ticks with Interlocked.
 */
using System.Diagnostics;
using System.Threading;
using SELLEZO.Forms;
using Xunit;

namespace SELLEZO.Forms.Tests
{
    public class MmTimerTests
    {
        /// <summary>
        /// Polls condition every 5 ms until it holds or ms milliseconds pass. It then evaluates the
        /// condition once more, so a condition that turns true right at the deadline still counts.
        /// On timeout it returns false rather than throwing.
        /// </summary>
        static bool WaitFor(System.Func<bool> condition, int ms = 2000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms) Thread.Sleep(5);
            return condition();
        }

        [Fact]
        public void SetExpireMsExpiresAfterTheTime()
        {
            using (var timer = new MmTimer())
            {
                var watch = Stopwatch.StartNew();
                Assert.Equal(0, timer.SetExpireMs(100));
                Assert.False(timer.IsExpired);
                Assert.True(WaitFor(() => timer.IsExpired));
                // The 90 ms lower bound sits just under the requested 100 ms, which allows for
                // timer granularity. The 2000 ms upper bound matches WaitFor's limit.
                Assert.InRange(watch.ElapsedMilliseconds, 90, 2000);

                // The expiry stops only the run it was set for: a periodic run afterwards goes on.
                timer.SetExpireMs(10);
                Assert.True(WaitFor(() => timer.IsExpired));
                int ticks = 0;
                timer.Tick += () => Interlocked.Increment(ref ticks);
                timer.TimePeriodic = 1;
                timer.Enabled = true;
                Assert.True(WaitFor(() => ticks >= 3));
            }
        }

        [Fact]
        public void SetExpireMsOfZeroStartsNothing()
        {
            using (var timer = new MmTimer())
            {
                // A zero time returns 1 instead of 0, and the 50 ms sleep shows that no expiry
                // arrives later.
                Assert.Equal(1, timer.SetExpireMs(0));
                Thread.Sleep(50);
                Assert.False(timer.IsExpired);
                Assert.False(timer.Enabled);
            }
        }

        [Fact]
        public void PeriodicTimerTicksUntilDisabled()
        {
            using (var timer = new MmTimer { TimePeriodic = 1, Interval = 10 })
            {
                int ticks = 0;
                timer.Tick += () => Interlocked.Increment(ref ticks);
                timer.Enabled = true;
                Assert.True(WaitFor(() => ticks >= 5));
                timer.Enabled = false;
                // Snapshot taken just after disabling: at a 10 ms interval, the following 100 ms
                // would add about ten ticks if the timer were still running.
                int stopped = ticks;
                Thread.Sleep(100);
                Assert.Equal(stopped, ticks);

                // Re-enabling and then disposing checks that Dispose turns off a running timer,
                // not only an idle one.
                timer.Enabled = true;
                timer.Dispose();
                Assert.False(timer.Enabled);
            }
        }
    }
}
