using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.EventTrigger;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;


namespace Torritix.DordeTor.Client.Plugin.Scheduler
{
    [SupportedOSPlatform("windows")]
    [Plugin(PluginId, PluginName, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(typeof(IScheduler))]
    [PluginRequires(Id = "{7c9e6679-7425-40de-944b-e07fc1f90ae7}", Version = PluginVersion)]
    public class Scheduler : IScheduler
    {
        #region Private members

        private const string PluginName = "Scheduler Plugin";
        private const string PluginVersion = "1.0";
        private const string PluginId = "{07102f67-1231-47ea-81d1-e954ae73a8f9}";
        private const string PluginDescription = "Scheduler Plugin for DordeTor";
        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://publisher.example";
        private const string PublisherSupport = "DordeTor Client";

        private readonly Logger.ILogger Logger = LogManager.GetLogger(typeof(Scheduler));
        private readonly IAgent _agent;
        private RegisteredWaitHandle _scanWaitHandle;

        public Scheduler(IAgent agent)
        {
            _agent = agent;
            // The container keeps the agent in static state, so the rules resolved from it share
            // the most recently constructed agent.
            SchedulerServiceContainer.Agent = agent;
        }

        #endregion

        #region Plugin Start/Stop Methods
        /// <summary>
        /// Method to start Scheduler plugin
        /// </summary>
        public void OnStartPlugin()
        {
            _ = Task.Run(() =>
            {
                try
                {
                    Logger.Info($@"Starting Scheduler plugin");

                    var schedulerDataAccess = SchedulerServiceContainer.ServiceProvider.GetService<ISchedulerDataAccess>();
                    // The whole startup runs on a background task, so the method returns before
                    // triggers are initialized or the scan is registered. Any failure is only
                    // logged.
                    foreach (var item in schedulerDataAccess.GetScheduleTriggerCriteria())
                    {
                        // Rules are matched by concrete class name: the stored trigger condition
                        // plus the suffix "Rule". For example, a condition of X selects the
                        // registered class named XRule. Renaming a rule class silently stops its
                        // schedules from being picked up.
                        var rule = SchedulerServiceContainer.ServiceProvider.GetServices(typeof(IPrimaryEventTrigger)).FirstOrDefault(x => x.GetType().Name == $"{item.PrimaryTriggercondition}Rule") as IPrimaryEventTrigger;
                        if (rule != null)
                        {
                            // Each rule initializes on its own task, so a slow or failing rule
                            // neither delays the others nor stops the periodic scan from being
                            // registered below.
                            _ = Task.Run(() =>
                            {
                                rule.Initialize();
                            });
                        }
                    }

                    string schedulerIntervalInMinutes = SchedulerServiceContainer.ApplicationSettingsConfiguration["SchedulerIntervalInMinutes"];
                    // The wait handle is never signalled, so the callback fires only on timeout
                    // and repeats because executeOnlyOnce is false. The interval setting is in
                    // minutes: a value of 5 gives 5 * 60 * 1000 = 300000 ms. A missing or
                    // non-numeric setting throws here and is caught below, leaving no periodic
                    // scan.
                    // A scan left by an earlier start is ended, so only one runs.
                    Interlocked.Exchange(ref _scanWaitHandle, ThreadPool.RegisterWaitForSingleObject(new AutoResetEvent(false), new WaitOrTimerCallback(ScanForTrigger), null, Convert.ToInt32(schedulerIntervalInMinutes) * 60 * 1000, false))?.Unregister(null);
                }
                catch (Exception ex)
                {
                    Logger.Error($@"Unable to start scheduler subscription {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Method to stop Scheduler plugin
        /// </summary>
        public void OnStopPlugin()
        {
            _ = Task.Run(() =>
            {
                Logger.Debug($@"Stopping scheduler plugin");
                try
                {
                    Interlocked.Exchange(ref _scanWaitHandle, null)?.Unregister(null);
                    var schedulerDataAccess = SchedulerServiceContainer.ServiceProvider.GetService<ISchedulerDataAccess>();
                    foreach (var item in schedulerDataAccess.GetScheduleTriggerCriteria())
                    {
                        // Unsubscribing happens on a background task, so plugin stop does not wait
                        // for the rules to detach.
                        var rule = SchedulerServiceContainer.ServiceProvider.GetServices(typeof(IPrimaryEventTrigger)).FirstOrDefault(x => x.GetType().Name == $"{item.PrimaryTriggercondition}Rule") as IPrimaryEventTrigger;
                        if (rule != null)
                        {
                            rule.UnSubscribe(item.EventName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($@"Unable to UnSubscribe event trigger : {ex.Message}");
                }
            });
        }
        #endregion

        #region IScheduler Implementation
        /// <summary>
        /// Method to validate event.
        /// </summary>
        /// <param name="eventName">Name of the event to look up</param>
        /// <returns>True if a schedule configuration exists for the event</returns>
        public Task<bool> IsScheduledCriteriaAvailableAsync(string eventName)
        {
            return Task.Run(() =>
            {
                Logger.Debug("Getting subscriber event details:");
                try
                {
                    var schedulerDataAccess = SchedulerServiceContainer.ServiceProvider.GetService<ISchedulerDataAccess>();
                    // Existence is checked by exact, case-sensitive event name. A store failure is
                    // logged and reported as false, the same as not found.
                    var subscriberEventDetails = schedulerDataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);
                    return (subscriberEventDetails != null);
                }
                catch (Exception ex)
                {
                    Logger.Error($@"Unable to fetch event details : {ex.Message}");
                }
                return false;
            });
        }
        #endregion

        /// <summary>
        /// Get agent plugin metadata.
        /// </summary>
        /// <returns>
        ///     An instance of <see cref="AgentPluginInfo"/>.
        /// </returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo()
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDescription,
                PluginApiVersion = PluginVersion,
            };
        }

        /// <summary>
        /// Returns the type of service plugin.
        /// </summary>
        /// <returns>
        /// <see cref="EServiceType"/> corresponding to the service plugin.
        /// </returns>
        public Task<EServiceType> GetServiceTypeAsync()
        {
            return Task.Run(() => EServiceType.Scheduler);
        }

        /// <summary>
        /// Registers or updates schedule configuration
        /// </summary>
        /// <param name="registerRequest">Request object(<see cref="SchedulerConfiguration"/>) to register scheduler configuration</param>
        /// <param name="eventName">Name of the event to register schedule configuration</param>
        /// <param name="expiryHours">Number of hours to set schedule configuration expiry</param>
        /// <returns>Status of setting schedule configuration (true/false)</returns>
        public Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration registerRequest, string eventName, decimal expiryHours, bool isUpdate = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    Logger.Info($@"Registering or updating schedule configuration - {eventName}");

                    var schedulerDataAccess = SchedulerServiceContainer.ServiceProvider.GetService<ISchedulerDataAccess>();
                    var setResult = schedulerDataAccess.SetScheduleTriggerCriteria(registerRequest, eventName, expiryHours);

                    if (setResult)
                    {
                        // Trigger setup only follows a successful store write, so a failed write
                        // leaves the rules untouched.
                        SchedulerUpdate(registerRequest, eventName, isUpdate);
                    }

                    return setResult;
                }
                catch (Exception ex)
                {
                    Logger.Error($@"Error occurred while RegisterOrUpdateAsync : {ex.Message}");
                    // Any exception, including a missing data access service, is reported as false
                    // rather than surfaced to the caller.
                    return false;
                }
            });
        }

        /// <summary>
        /// Method to update scheduler changes
        /// </summary>
        /// <param name="registerRequest">Request object(<see cref="SchedulerConfiguration"/>) to register scheduler configuration</param>
        /// <param name="eventName">Name of the event to register schedule configuration</param>
        /// <param name="isUpdate">Whether the next trigger time is recalculated for an existing configuration</param>
        private static void SchedulerUpdate(SchedulerConfiguration registerRequest, string eventName, bool isUpdate)
        {
            var schedulerDataAccess = SchedulerServiceContainer.ServiceProvider.GetService<ISchedulerDataAccess>();
            // Event-based rules take precedence. The periodic rule set is only searched when no
            // event rule has the matching name.
            var rule = SchedulerServiceContainer.ServiceProvider.GetServices(typeof(IPrimaryEventTrigger)).FirstOrDefault(x => x.GetType().Name == $"{registerRequest.PrimaryTriggerCondition}Rule") as IPrimaryEventTrigger;
            if (rule != null)
            {
                // Initialize is called again on every register or update of an event-based
                // schedule, not only at plugin start.
                rule.UnSubscribe(eventName);
                rule.Initialize();
            }
            else
            {
                var primaryPeriodicRule = SchedulerServiceContainer.ServiceProvider.GetServices(typeof(IPrimaryPeriodicTrigger)).FirstOrDefault(x => x.GetType().Name == $"{registerRequest.PrimaryTriggerCondition}Rule") as IPrimaryPeriodicTrigger;
                if (primaryPeriodicRule != null)
                {
                    var nextTriggerTime = schedulerDataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName)?.NextTriggerTime;
                    // A new periodic schedule has no next trigger time yet (zero), so one is
                    // computed. An existing schedule keeps its stored time unless the caller asks
                    // for an update. If the event is not found, the lookup yields null, which is
                    // not equal to zero, so nothing is computed unless isUpdate is set.
                    if ((nextTriggerTime == default(long)) || isUpdate)
                    {
                        primaryPeriodicRule.UpdateNextTriggerTime(registerRequest, eventName);
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters schedule configuration
        /// </summary>
        /// <param name="eventName">Name of the event to unregister schedule configuration</param>
        /// <returns>Status of deleting schedule configuration (true/false)</returns>
        public Task<bool> UnRegisterAsync(string eventName)
        {
            return Task.Run(() =>
            {
                try
                {
                    Logger.Info($@"Unregistering schedule configuration - {eventName}");

                    var schedulerDataAccess = SchedulerServiceContainer.ServiceProvider.GetService<ISchedulerDataAccess>();
                    // The criteria are read before removal, because the trigger condition they
                    // hold is needed to find the rule to unsubscribe afterwards.
                    var trigger = schedulerDataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);
                    var removeResult = schedulerDataAccess.RemoveScheduleTriggerCriteria(eventName);

                    if (removeResult && trigger != null)
                    {
                        var rule = SchedulerServiceContainer.ServiceProvider.GetServices(typeof(IPrimaryEventTrigger)).FirstOrDefault(x => x.GetType().Name == $"{trigger.PrimaryTriggercondition}Rule") as IPrimaryEventTrigger;
                        if (rule != null)
                        {
                            rule.UnSubscribe(eventName);
                            rule.Initialize();
                        }
                    }
                    return removeResult;
                }
                catch (Exception ex)
                {
                    Logger.Error($@"Error ocurred while UnRegisterAsync : {ex.Message}");
                    return false;
                }
            });
        }

        /// <summary>
        /// Delete all schedule configurations
        /// </summary>
        /// <returns>Status of deleting all schedule configurations (true/false)</returns>
        public Task<bool> DeleteAllAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    Logger.Info($@"Deleting all schedule configuration");

                    var schedulerDataAccess = SchedulerServiceContainer.ServiceProvider.GetService<ISchedulerDataAccess>();
                    var deleteResult = schedulerDataAccess.DeleteAllTriggerCriteria();

                    if (deleteResult)
                    {
                        var rules = SchedulerServiceContainer.ServiceProvider.GetServices(typeof(IPrimaryEventTrigger));
                        foreach (var rule in rules)
                        {
                            (rule as IPrimaryEventTrigger).UnSubscribe(null);
                        }
                    }

                    return deleteResult;
                }
                catch (Exception ex)
                {
                    Logger.Error($@"Error occurred while DeleteAllAsync : {ex.Message}");
                    return false;
                }
            });
        }

        /// <summary>
        /// Scans for the periodic Scheduler trigger
        /// </summary>
        /// <param name="state">State object passed to RegisterWaitForSingleObject (null)</param>
        /// <param name="timedOut">True when the callback is raised by the interval elapsing</param>
        void ScanForTrigger(object state, bool timedOut)
        {
            // This runs on a thread-pool thread each interval. Exceptions must not escape the
            // callback, so everything is caught and logged.
            try
            {
                Logger.Info($@"Scanning for schedule trigger");

                var schedulerDataAccess = SchedulerServiceContainer.ServiceProvider.GetService<ISchedulerDataAccess>();
                foreach (var item in schedulerDataAccess.GetScheduleTriggerCriteria())
                {
                    // Event-based schedules find no periodic rule here, so result stays false and
                    // they are never raised by the scan.
                    var rule = SchedulerServiceContainer.ServiceProvider.GetServices(typeof(IPrimaryPeriodicTrigger)).FirstOrDefault(x => x.GetType().Name == $"{item.PrimaryTriggercondition}Rule") as IPrimaryPeriodicTrigger;
                    bool result = false;
                    if (rule != null)
                    {
                        result = rule.Execute(item);
                    }

                    if (result)
                    {
                        Logger.Info($@"Scheduler raising the event for {item.EventName}");
                        // The event is raised before the last trigger time is recorded. If raising
                        // throws, the time is not updated and the remaining items in this scan are
                        // skipped, because the catch wraps the whole loop.
                        _agent.RaiseEvent(item.EventName, this, new EventManagerArgs(null), true);
                        schedulerDataAccess.UpdateLastTriggerTime(item.EventName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($@"Error occurred while ScanForTrigger : {ex.Message}");
            }
        }

        /// <summary>
        /// Notifies a task with the given event message asynchronously.
        /// </summary>
        /// <param name="eventMessage">The event message for Base Command.</param>
        /// <returns>The notification task.</returns>
        public Task NotifyAsync(BaseCommand eventMessage)
        {
            return Task.Run(() => { Logger.Debug($@"NotifyAsync method executed"); });
        }

        /// <summary>
        /// Notifies a task with the given event message asynchronously.
        /// </summary>
        /// <param name="eventMessage">The event message for Message Response.</param>
        /// <returns>The notification task.</returns>
        public Task NotifyAsync(MessageResponse eventMessage)
        {
            return Task.Run(() => { Logger.Debug($@"NotifyAsync method executed"); });
        }
    }
}
