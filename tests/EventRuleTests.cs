using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.ServiceProcess;
using Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.EventTrigger;
using Torritix.DordeTor.Client.Utilities;
using Xunit;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Tests
{
    public class EventRuleTests : HostTest
    {
        /// <summary>
        /// Every request watches the Application log for id 1000 unless a test changes EventSource
        /// or EventId afterwards.
        /// </summary>
        private static SchedulerConfiguration Request(PrimaryTriggerCondition condition) =>
            new SchedulerConfiguration { PrimaryTriggerCondition = condition, EventSource = "Application", EventId = 1000 };

        /// <summary>
        /// The reason travels as the event's Tag under the agent event name OnUserSessionChange,
        /// and Agent.RaiseEvent calls every handler before it returns.
        /// </summary>
        internal static void SessionChange(SessionChangeReason reason) =>
            Host.Agent.RaiseEvent("OnUserSessionChange", Host.Agent, new EventManagerArgs(reason), false);

        [Fact]
        public void LogonRaisesSessionChangeSchedulesAndUnlockRaisesUnlockSchedules()
        {
            Assert.True(Host.Register("logon", Request(PrimaryTriggerCondition.OnSessionChange)));
            Assert.True(Host.Register("unlock", Request(PrimaryTriggerCondition.OnSystemUnlock)));
            var logon = Host.Listen("logon");
            var unlock = Host.Listen("unlock");

            // A lock is neither a logon nor an unlock, so neither schedule may be raised.
            SessionChange(SessionChangeReason.SessionLock);
            Assert.Empty(logon);
            Assert.Empty(unlock);

            // Logon and console connect both count as session changes, which gives logon 2 raises
            // while unlock stays empty.
            SessionChange(SessionChangeReason.SessionLogon);
            SessionChange(SessionChangeReason.ConsoleConnect);
            Assert.Equal(2, logon.Count);
            Assert.Empty(unlock);

            SessionChange(SessionChangeReason.SessionUnlock);
            Assert.Equal(2, logon.Count);
            Assert.Single(unlock);
            // The stored unlock schedule must record when it was raised, as a nonzero
            // LastTriggerTime.
            Assert.NotEqual(0, Host.Stored("unlock").LastTriggerTime);
        }

        [Fact]
        public void MatchingEventLogRecordRaisesItsSchedule()
        {
            Assert.True(Host.Register("record", Request(PrimaryTriggerCondition.RunOnEventTriggered)));
            var raised = Host.Listen("record");

            // Each of these three records misses one part: the message lacks the product name, the
            // id is 1001, or the log is System. WriteRecord matches watchers on log name
            // case-insensitively and on the exact id.
            EventLogWatcher.WriteRecord("Application", 1000, "an update without the product name");
            EventLogWatcher.WriteRecord("Application", 1001, "DordeTor update");
            EventLogWatcher.WriteRecord("System", 1000, "DordeTor update");
            Assert.Empty(raised);

            EventLogWatcher.WriteRecord("Application", 1000, "DordeTor update");
            Assert.Single(raised);

            // After unregistering, the same matching record must leave the count at 1.
            Assert.True(Host.Scheduler.UnRegisterAsync("record").Result);
            EventLogWatcher.WriteRecord("Application", 1000, "DordeTor update");
            Assert.Single(raised);
        }

        [Fact]
        public void OneRecordRaisesEachScheduleOfItsLogAndIdOnce()
        {
            Assert.True(Host.Register("ev1", Request(PrimaryTriggerCondition.RunOnEventTriggered)));
            Assert.True(Host.Register("ev2", Request(PrimaryTriggerCondition.RunOnEventTriggered)));
            var system = Request(PrimaryTriggerCondition.RunOnEventTriggered);
            system.EventSource = "System";
            Assert.True(Host.Register("ev3", system));
            var ev1 = Host.Listen("ev1");
            var ev2 = Host.Listen("ev2");
            var ev3 = Host.Listen("ev3");

            // One record for Application and id 1000 must reach both schedules on that log, once
            // each, and must not reach the System schedule.
            EventLogWatcher.WriteRecord("Application", 1000, "DordeTor update");

            Assert.Single(ev1);
            Assert.Single(ev2);
            Assert.Empty(ev3);
        }

        [Fact]
        public void ALogThatCannotBeWatchedLeavesTheOtherEventLogSchedulesArmed()
        {
            // NoSuchLog is not among the watcher's known logs and no record is written to it
            // first, so enabling a watcher on it throws InvalidOperationException.
            var missing = Request(PrimaryTriggerCondition.RunOnEventTriggered);
            missing.EventSource = "NoSuchLog";
            Assert.True(Host.Register("missing", missing));
            Assert.True(Host.Register("record", Request(PrimaryTriggerCondition.RunOnEventTriggered)));
            var raised = Host.Listen("record");

            // One call arms every stored schedule of the rule that can be watched.
            var rule = Host.Resolve<IEnumerable<IPrimaryEventTrigger>>().OfType<RunOnEventTriggeredRule>().Single();
            // Clearing and re-initialising makes the rule try the NoSuchLog schedule again; the
            // record below shows that the failure did not stop the Application schedule from being
            // armed.
            rule.UnSubscribe(null);
            rule.Initialize();

            EventLogWatcher.WriteRecord("Application", 1000, "DordeTor update");
            Assert.Single(raised);
        }

        [Fact]
        public void UpdatedEventLogScheduleIsWatchedOnItsNewId()
        {
            Assert.True(Host.Register("moved", Request(PrimaryTriggerCondition.RunOnEventTriggered)));
            var update = Request(PrimaryTriggerCondition.RunOnEventTriggered);
            update.EventId = 1001;
            // Updating the schedule's EventId from 1000 to 1001 must move its watcher, so the old
            // id stays silent and the new id raises once.
            Assert.True(Host.Scheduler.RegisterOrUpdateAsync(update, "moved", 0, true).Result);
            var raised = Host.Listen("moved");

            EventLogWatcher.WriteRecord("Application", 1000, "DordeTor update");
            Assert.Empty(raised);
            EventLogWatcher.WriteRecord("Application", 1001, "DordeTor update");
            Assert.Single(raised);
        }

        [Fact]
        public void UnregisteringOneScheduleKeepsTheOthersOfItsRuleArmed()
        {
            Assert.True(Host.Register("s1", Request(PrimaryTriggerCondition.OnSessionChange)));
            Assert.True(Host.Register("s2", Request(PrimaryTriggerCondition.OnSessionChange)));
            Assert.True(Host.Register("u1", Request(PrimaryTriggerCondition.OnSystemUnlock)));
            Assert.True(Host.Register("netc", Request(PrimaryTriggerCondition.RunOnNetworkConnected)));
            Assert.True(Host.Register("netc2", Request(PrimaryTriggerCondition.RunOnNetworkConnected)));
            var s2 = Host.Listen("s2");
            var u1 = Host.Listen("u1");
            var netc2 = Host.Listen("netc2");

            // Removing s1 and netc must not disarm s2 and netc2, which use the same rules.
            Assert.True(Host.Scheduler.UnRegisterAsync("s1").Result);
            Assert.True(Host.Scheduler.UnRegisterAsync("netc").Result);
            SessionChange(SessionChangeReason.SessionLogon);
            SessionChange(SessionChangeReason.SessionUnlock);
            ((NetworkConnectionChecker)Host.Resolve<INetworkConnectionChecker>()).NetworkAvailabilityChanged(true);

            Assert.Single(s2);
            Assert.Single(u1);
            Assert.Single(netc2);
        }

        [Fact]
        public void NetworkSchedulesAreRaisedOncePerChange()
        {
            Assert.True(Host.Register("connected1", Request(PrimaryTriggerCondition.RunOnNetworkConnected)));
            Assert.True(Host.Register("connected2", Request(PrimaryTriggerCondition.RunOnNetworkConnected)));
            Assert.True(Host.Register("anyChange", Request(PrimaryTriggerCondition.RunOnNetworkStatusChange)));
            var connected1 = Host.Listen("connected1");
            var connected2 = Host.Listen("connected2");
            var anyChange = Host.Listen("anyChange");
            var checker = (NetworkConnectionChecker)Host.Resolve<INetworkConnectionChecker>();

            // With isAvailable false the checker raises only when some caller asked for every
            // change. The test expects the status-change schedule to get this change and the
            // connected schedules not to.
            checker.NetworkAvailabilityChanged(false);
            Assert.Empty(connected1);
            Assert.Single(anyChange);

            // Available reaches all three schedules, so anyChange counts 2 while each connected
            // schedule counts 1.
            checker.NetworkAvailabilityChanged(true);
            Assert.Single(connected1);
            Assert.Single(connected2);
            Assert.Equal(2, anyChange.Count);
        }
    }
}
