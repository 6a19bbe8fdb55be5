using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities;
using Xunit;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Tests
{
    /// <summary>
    /// The container, the agent and the unit of work are static, so every test runs in this one collection.
    /// </summary>
    [CollectionDefinition(nameof(Host), DisableParallelization = true)]
    public class HostCollection
    {
    }

    /// <summary>
    /// The agent with the data store and the Scheduler loaded, as the start program joins them.
    /// </summary>
    internal static class Host
    {
        public static readonly Agent Agent = new Agent();
        public static readonly CentralDataStore DataStore = new CentralDataStore();
        public static readonly Scheduler Scheduler;

        static Host()
        {
            Agent.Plugins.Add(DataStore);
            Scheduler = new Scheduler(Agent);
            Agent.Plugins.Add(Scheduler);
        }

        public static T Resolve<T>() => SchedulerServiceContainer.ServiceProvider.GetService<T>();

        public static PrimaryTrigger Stored(string eventName) =>
            Resolve<ISchedulerDataAccess>().GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);

        public static void SetNextTriggerTime(string eventName, DateTime nextTriggerTime)
        {
            var trigger = Stored(eventName);
            trigger.NextTriggerTime = nextTriggerTime.ToUnixTimeStamp();
            Assert.True(Resolve<ISchedulerDataAccess>().UpdateNextTriggerTime(trigger));
        }

        public static bool Register(string eventName, SchedulerConfiguration request, decimal expiryHours = 0) =>
            Scheduler.RegisterOrUpdateAsync(request, eventName, expiryHours).Result;

        /// <summary>
        /// Calls the private periodic scan instead of waiting for its timer.
        /// </summary>
        public static void Scan() =>
            typeof(Scheduler).GetMethod("ScanForTrigger", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Scheduler, [null, true]);

        /// <summary>
        /// Counts the raises of an event name.
        /// </summary>
        public static List<object> Listen(string eventName)
        {
            var raised = new List<object>();
            Agent.RegisterForEvent(eventName, (sender, e) => raised.Add(sender));
            return raised;
        }
    }

    /// <summary>
    /// Clears the store and the data store's state before each test.
    /// </summary>
    [Collection(nameof(Host))]
    public abstract class HostTest
    {
        protected HostTest()
        {
            Host.DataStore.IsBusy = false;
            Host.DataStore.Alerts.Clear();
            Assert.True(Host.Scheduler.DeleteAllAsync().Result);
        }
    }
}
