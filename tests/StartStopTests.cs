/*
 * Checks that stopping and starting the Scheduler plugin detaches and re-arms its event schedules
 * and its periodic scan, and that NotifyAsync completes. The tests poll for the effects of stop
 * and start rather than expecting them at once: LogonUntil raises logons until the outcome
 * matches, and ScanAfter reads the private scan handle by reflection until it changes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Torritix.DordeTor.Client.DomainModel;
using Xunit;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Tests
{
    public class StartStopTests : HostTest
    {
        /// <summary>
        /// Raises logons until one reaches the schedule as wanted, for at most ten seconds.
        /// </summary>
        private static bool LogonUntil(List<object> raised, bool wanted)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                // Cleared each round so that only the current logon decides the result.
                raised.Clear();
                EventRuleTests.SessionChange(SessionChangeReason.SessionLogon);
                if ((raised.Count > 0) == wanted)
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            while (watch.Elapsed.TotalSeconds < 10);
            return false;
        }

        [Fact]
        public void StopDetachesAndStartArmsStoredEventSchedules()
        {
            Assert.True(Host.Register("logon", new SchedulerConfiguration { PrimaryTriggerCondition = PrimaryTriggerCondition.OnSessionChange }));
            var raised = Host.Listen("logon");

            Host.Scheduler.OnStopPlugin();
            Assert.True(LogonUntil(raised, false));

            Host.Scheduler.OnStartPlugin();
            Assert.True(LogonUntil(raised, true));
        }

        /// <summary>
        /// Reads the private wait handle of the periodic scan, which the test below expects to be
        /// null after stop.
        /// </summary>
        private static RegisteredWaitHandle Scan =>
            (RegisteredWaitHandle)typeof(Scheduler).GetField("_scanWaitHandle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Scheduler);

        /// <summary>
        /// Waits, for at most ten seconds, until the periodic scan is another than the previous one, and returns it.
        /// </summary>
        private static RegisteredWaitHandle ScanAfter(RegisteredWaitHandle previous)
        {
            var watch = Stopwatch.StartNew();
            while (Scan == previous && watch.Elapsed.TotalSeconds < 10)
            {
                Thread.Sleep(50);
            }
            return Scan;
        }

        [Fact]
        public void StartAgainAndStopEndThePreviousScan()
        {
            var before = Scan;
            Host.Scheduler.OnStartPlugin();
            var first = ScanAfter(before);
            // Each start replaces the scan handle, and the lines at the end check that the
            // replaced one was ended.
            Host.Scheduler.OnStartPlugin();
            var second = ScanAfter(first);
            Host.Scheduler.OnStopPlugin();
            // After stop, no scan handle is kept.
            Assert.Null(ScanAfter(second));

            // Unregister answers false for a scan that has already been ended.
            Assert.False(first.Unregister(null));
            Assert.False(second.Unregister(null));
        }

        [Fact]
        public void AwaitedNotifyCompletes()
        {
            // Wait with a timeout returns false instead of hanging if the notify never completes.
            Assert.True(Host.Scheduler.NotifyAsync(new BaseCommand()).Wait(5000));
            Assert.True(Host.Scheduler.NotifyAsync(new MessageResponse()).Wait(5000));
        }
    }
}
