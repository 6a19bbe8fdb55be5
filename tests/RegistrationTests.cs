/*
 * Checks the Scheduler's identity and how it stores schedules keyed by event name: registering,
 * registering again, unregistering, clearing and refusing. Each test works against the shared
 * scheduler through Host and reads the store back through ISchedulerDataAccess, which the base
 * class has emptied before the test starts.
 */
using System;
using System.Linq;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Xunit;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Tests
{
    public class RegistrationTests : HostTest
    {
        /// <summary>
        /// Only read and never changed, so several tests and registrations reuse this one instance.
        /// </summary>
        private static readonly SchedulerConfiguration Interval = new SchedulerConfiguration
        {
            PrimaryTriggerCondition = PrimaryTriggerCondition.RunEveryTimeAfterTimeInterval,
            TimeIntervalInMinutes = 30,
            SecondaryTriggerConditions = [SecondaryTriggerCondition.RunWhenDordeTorNotBusy]
        };

        [Fact]
        public void PluginIdentifiesItself()
        {
            var info = Host.Scheduler.GetAgentPluginInfo();

            Assert.Equal("Scheduler Plugin", info.PluginName);
            Assert.Equal(new Guid("07102f67-1231-47ea-81d1-e954ae73a8f9"), info.PluginGuid);
            Assert.Equal(EServiceType.Scheduler, Host.Scheduler.GetServiceTypeAsync().Result);
        }

        [Fact]
        public void RegisteredScheduleIsFoundUntilUnregistered()
        {
            Assert.True(Host.Register("reg.found", Interval));
            Assert.True(Host.Scheduler.IsScheduledCriteriaAvailableAsync("reg.found").Result);
            // The secondary condition is stored as the enum's name string, so it is compared
            // through ToString.
            Assert.Equal(SecondaryTriggerCondition.RunWhenDordeTorNotBusy.ToString(), Host.Stored("reg.found").SecondaryTrigger.Single().SecondaryTriggercondition);

            Assert.True(Host.Scheduler.UnRegisterAsync("reg.found").Result);
            Assert.False(Host.Scheduler.IsScheduledCriteriaAvailableAsync("reg.found").Result);
        }

        [Fact]
        public void EventNamesDifferingInCaseAreTwoSchedules()
        {
            // An OnSessionChange request with no secondary conditions, reused for both names.
            var session = new SchedulerConfiguration { PrimaryTriggerCondition = PrimaryTriggerCondition.OnSessionChange, SecondaryTriggerConditions = [] };
            Assert.True(Host.Register("Tick", session));
            Assert.True(Host.Register("tick", session));

            // Names are compared case-sensitively: both registrations succeed, and unregistering
            // one leaves the other.
            Assert.True(Host.Scheduler.IsScheduledCriteriaAvailableAsync("tick").Result);
            Assert.True(Host.Scheduler.UnRegisterAsync("tick").Result);
            Assert.True(Host.Scheduler.IsScheduledCriteriaAvailableAsync("Tick").Result);
        }

        [Fact]
        public void DeleteAllRemovesEverySchedule()
        {
            Assert.True(Host.Register("reg.first", Interval));
            Assert.True(Host.Register("reg.second", Interval));

            Assert.True(Host.Scheduler.DeleteAllAsync().Result);

            // Checked through the data access directly rather than by name lookup, so any leftover
            // schedule fails the test.
            Assert.Empty(Host.Resolve<ISchedulerDataAccess>().GetScheduleTriggerCriteria());
        }

        [Fact]
        public void RegisteringAgainUpdatesTheOneStoredSchedule()
        {
            Assert.True(Host.Register("reg.update", Interval));
            var update = new SchedulerConfiguration { PrimaryTriggerCondition = PrimaryTriggerCondition.None, SecondaryTriggerConditions = [] };

            // A second registration under the same name replaces the stored condition and
            // secondary list instead of adding a row; Single below fails if two are stored.
            Assert.True(Host.Register("reg.update", update));

            var stored = Host.Resolve<ISchedulerDataAccess>().GetScheduleTriggerCriteria().Single();
            Assert.Equal("reg.update", stored.EventName);
            Assert.Equal(PrimaryTriggerCondition.None.ToString(), stored.PrimaryTriggercondition);
            Assert.Empty(stored.SecondaryTrigger);
        }

        [Fact]
        public void EmptyEventNameIsRefused()
        {
            // An empty event name makes registration return false and store nothing.
            Assert.False(Host.Register("", Interval));
            Assert.Empty(Host.Resolve<ISchedulerDataAccess>().GetScheduleTriggerCriteria());
        }
    }
}
