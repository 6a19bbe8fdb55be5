/*
 * Checks the secondary trigger rules that gate whether a due schedule is raised, both through full
 * scans and session changes and by running single rules taken from the service container. Passes
 * finds a rule by its class name, the condition name followed by Rule, and runs it on an empty
 * SecondaryTrigger.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using Xunit;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Tests
{
    public class SecondaryConditionTests : HostTest
    {
        /// <summary>
        /// Single throws unless exactly one registered rule has that class name.
        /// </summary>
        private static bool Passes(SecondaryTriggerCondition condition) =>
            Host.Resolve<IEnumerable<ISecondaryTrigger>>().Single(x => x.GetType().Name == $"{condition}Rule").Execute(new SecondaryTrigger());

        [Fact]
        public void ScheduleIsRaisedOnlyWhileAllItsConditionsPass()
        {
            List<SecondaryTriggerCondition> conditions = [SecondaryTriggerCondition.RunWhenDordeTorNotBusy, SecondaryTriggerCondition.RunWhenNoValidAlerts];
            Assert.True(Host.Register("scan", new SchedulerConfiguration { PrimaryTriggerCondition = PrimaryTriggerCondition.None, SecondaryTriggerConditions = conditions }));
            Assert.True(Host.Register("logon", new SchedulerConfiguration { PrimaryTriggerCondition = PrimaryTriggerCondition.OnSessionChange, SecondaryTriggerConditions = conditions }));
            var scan = Host.Listen("scan");
            var logon = Host.Listen("logon");
            // Runs a scan for the None schedule and a logon for the session schedule, so each gate
            // is checked on both paths.
            void Raise()
            {
                Host.Scan();
                EventRuleTests.SessionChange(SessionChangeReason.SessionLogon);
            }

            Host.DataStore.IsBusy = true;
            Raise();
            Host.DataStore.IsBusy = false;
            // With busy cleared, a critical alert alone must still block both schedules.
            Host.DataStore.Alerts.Add(new AlertDetails { Name = "disk", Severity = "critical" });
            Raise();
            Assert.Empty(scan);
            Assert.Empty(logon);

            // Lowered to Warning, the alert no longer blocks, so each schedule is raised once.
            Host.DataStore.Alerts[0].Severity = "Warning";
            Raise();
            Assert.Single(scan);
            Assert.Single(logon);
        }

        [Fact]
        public void ManagerFailsAConditionWithoutRule()
        {
            var manager = Host.Resolve<ISecondaryTriggerManager>();

            // An empty list passes, while a condition name with no matching rule fails the whole
            // check.
            Assert.True(manager.SecondaryTriggerExecution(new PrimaryTrigger { SecondaryTrigger = [] }));
            Assert.False(manager.SecondaryTriggerExecution(new PrimaryTrigger { SecondaryTrigger = [new SecondaryTrigger { SecondaryTriggercondition = "RunWhenMoonIsFull" }] }));
        }

        [Fact]
        public void DataStoreRulesWithoutDataStorePlugin()
        {
            // Removed so the rules find no data store; the finally block adds it back because
            // every test shares the agent.
            Host.Agent.Plugins.Remove(Host.DataStore);
            try
            {
                // Without the data store, the alert rule passes while the busy and battery rules
                // fail.
                Assert.True(Passes(SecondaryTriggerCondition.RunWhenNoValidAlerts));
                Assert.False(Passes(SecondaryTriggerCondition.RunWhenDordeTorNotBusy));
                Assert.False(Passes(SecondaryTriggerCondition.RunWhenBatteryIsCharged));
            }
            finally
            {
                Host.Agent.Plugins.Add(Host.DataStore);
            }
        }

        [Fact]
        public void SystemIdleAndUserActiveNeverBothPass()
        {
            // The two rules are expected to give opposite answers at any one moment.
            Assert.NotEqual(Passes(SecondaryTriggerCondition.RunWhenSystemIsIdle), Passes(SecondaryTriggerCondition.RunWhenUserIsActive));
        }

        [Fact]
        public void UIIsNotOpenFailsWhileDordeTorRuns()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string program = Path.Combine(folder, "DordeTor");
            // Copies sleep under the name DordeTor so that a process of that name runs for up to
            // 30 seconds.
            File.Copy("/bin/sleep", program);
            using (var process = Process.Start(program, "30"))
            {
                try
                {
                    Assert.False(Passes(SecondaryTriggerCondition.RunWhenUIIsNotOpen));
                }
                finally
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            Directory.Delete(folder, true);

            // Once the process has been killed and has exited, the same rule passes.
            Assert.True(Passes(SecondaryTriggerCondition.RunWhenUIIsNotOpen));
        }
    }
}
