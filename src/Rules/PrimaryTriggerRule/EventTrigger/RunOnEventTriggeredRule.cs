/*
 * Watches Windows event logs for the stored event-triggered schedules and raises the matching
 * plugin event when a record arrives. Initialize reads every trigger whose primary condition is
 * RunOnEventTriggered and keeps one EventLogWatcher per event name in a shared dictionary.
 * UnSubscribe removes and disposes one of those watchers or all of them. Every record a watcher
 * delivers reaches Watcher_EventRecordWritten, which rereads the triggers and fires those whose
 * event id matches and whose own watcher delivered the record. Nothing is watched until Initialize
 * has run, and a watcher stays live until UnSubscribe disposes it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using Torritix.DordeTor.Client.Logger;
using System.Diagnostics.Eventing.Reader;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.EventTrigger
{
    /// <summary>
    /// This class contains methods executing logic for RunOnEventTriggeredRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunOnEventTriggeredRule : IPrimaryEventTrigger
    {

        #region Private fields
        private readonly ISecondaryTriggerManager _secondaryTriggerManager;
        private readonly ISchedulerDataAccess _dataAccess;
        private readonly IAgent _agent;
        /// <summary>
        /// Holds one watcher per trigger EventName and is shared by all three methods. The handler
        /// compares its sender against this map, so a watcher taken out of it stops firing triggers
        /// even if a late record still arrives.
        /// </summary>
        private readonly ConcurrentDictionary<string, EventLogWatcher> eventWatchers = new ConcurrentDictionary<string, EventLogWatcher>();
        #endregion

        #region Private Members
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunOnEventTriggeredRule));
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for RunOnEventTriggeredRule
        /// </summary>
        /// <param name="schedulerDataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        /// <param name="agent"></param>
        public RunOnEventTriggeredRule(ISchedulerDataAccess schedulerDataAccess, ISecondaryTriggerManager secondaryTriggerManager, IAgent agent)
        {
            _secondaryTriggerManager = secondaryTriggerManager;
            _dataAccess = schedulerDataAccess;
            _agent = agent;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Init event handler and register to the system log events.
        /// </summary>

        public void Initialize()
        {
            // Initialize can be called more than once; names already in the map are skipped, so a
            // repeat call only adds watchers for new trigger names.
            this.Logger.Debug("Subscribing to the system log event");
            try
            {
                // The condition is stored as text, so a trigger matches only when its value equals
                // the enum member's name exactly.
                var triggers = _dataAccess.GetScheduleTriggerCriteria().Where(x => x.PrimaryTriggercondition == PrimaryTriggerCondition.RunOnEventTriggered.ToString());
                foreach (PrimaryTrigger trigger in triggers)
                {
                    // The check is by name alone, so a trigger whose EventSource or EventId
                    // changed under the same name keeps its existing watcher.
                    if (!this.eventWatchers.ContainsKey(trigger.EventName))
                    {
                        // PathType.LogName makes EventSource the name of a log. The XPath keeps
                        // only records with the trigger's id; for example, EventId 100 gives the
                        // query *[System/EventID=100].
                        EventLogWatcher watcher = new EventLogWatcher(new EventLogQuery(trigger.EventSource, PathType.LogName,
                             string.Format("*[System/EventID={0}]", trigger.EventId)));
                        // The handler is attached only when this call actually placed the watcher
                        // in the map, so a watcher that is not in the map never gets the handler.
                        if (eventWatchers.TryAdd(trigger.EventName, watcher))
                        {
                            // The handler is attached before the watcher is enabled, so no record
                            // written right after enabling is missed.
                            watcher.EventRecordWritten += Watcher_EventRecordWritten;
                            try
                            {
                                // Enabling is the step that opens the log subscription, and it
                                // throws here when the log or query cannot be used.
                                watcher.Enabled = true;
                            }
                            catch (Exception ex)
                            {
                                // A log or query that cannot be watched leaves only this trigger
                                // without a watcher; it is released, so the next call tries again.
                                eventWatchers.TryRemove(new KeyValuePair<string, EventLogWatcher>(trigger.EventName, watcher));
                                // The watcher is disposed only after it has left the map, so the
                                // handler can no longer match a disposed watcher.
                                watcher.Dispose();
                                this.Logger.Error("An error occurred while subscribing to the system log event of " + trigger.EventName + " : " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed read of the stored triggers leaves them all without watchers until the
                // next call.
                this.Logger.Error("An error occurred while subscribing to the system log event : " + ex.Message);
            }
        }

        /// <summary>
        /// UnSubscribe to system log events.
        /// </summary>
        /// <param name="eventName"></param>

        public void UnSubscribe(string eventName)
        {
            // A null name means tear down every watcher; any other name affects only that entry,
            // and an unknown name does nothing.
            if (eventName is null)
            {
                //Unsubscribe all registered events
                foreach (var item in eventWatchers)
                {
                    // Entries with a null value are left in the map and are not logged.
                    if (item.Value != null)
                    {
                        this.Logger.Debug("Unsubscribing Event : " + item.Key);
                        // A ConcurrentDictionary may be changed while it is being enumerated, so
                        // removing entries inside this loop does not throw. Removal comes before
                        // the handler is detached, disabled and disposed, so the sender check
                        // fails for any late record.
                        eventWatchers.TryRemove(item.Key, out _);
                        item.Value.EventRecordWritten -= Watcher_EventRecordWritten;
                        item.Value.Enabled = false;
                        item.Value.Dispose();
                    }
                }
            }
            else if (eventWatchers.TryGetValue(eventName, out var watcher))
            {
                // Unsubscribe specific event
                this.Logger.Debug("Unsubscribing Event : " + eventName);
                // The same order is used as in the loop above: take the watcher out of the map,
                // then detach the handler, disable the watcher and dispose it.
                eventWatchers.TryRemove(eventName, out _);
                watcher.EventRecordWritten -= Watcher_EventRecordWritten;
                watcher.Enabled = false;
                watcher.Dispose();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Execute the EventRecordWritten event handler and do final evaluation based on the secondary trigger condition
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Watcher_EventRecordWritten(object sender, EventRecordWrittenEventArgs e)
        {
            try
            {
                // A callback can arrive with no record, for example when the watcher reports an
                // error, so such a call only logs and returns.
                if (e == null || e.EventRecord == null)
                {
                    this.Logger.Info("Event recieved from EventWatcher Watcher_EventRecordWritten is null");
                    return;
                }
                // Only records whose first property mentions "dordetor", ignoring case, are
                // acted on; others are dropped without a log entry.
                if (e.EventRecord.Properties.ElementAtOrDefault(0) != null && e.EventRecord.Properties[0].Value != null)
                {
                    // The match uses the current culture and ignores case, so any casing of the
                    // word in the first property passes.
                    if (e.EventRecord.Properties[0].Value.ToString().Contains("dordetor",
                        StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.Logger.Info("Event recieved from EventWatcher");
                        // The triggers are reread on every record, so stored changes are seen here
                        // without calling Initialize again.
                        var triggers = _dataAccess.GetScheduleTriggerCriteria().Where(x => x.PrimaryTriggercondition == PrimaryTriggerCondition.RunOnEventTriggered.ToString());
                        foreach (PrimaryTrigger trigger in triggers)
                        {
                            // The secondary condition is the first operand below, so it is
                            // evaluated for every stored trigger. That includes triggers this
                            // record does not match.
                            bool isSecondaryTriggerEval = _secondaryTriggerManager.SecondaryTriggerExecution(trigger);
                            // The sender check ties a record to its own watcher. If two triggers
                            // both use EventId 100 on different logs, a record from one log fires
                            // only the trigger that watches that log.
                            if (isSecondaryTriggerEval && trigger.EventId == e.EventRecord.Id && eventWatchers.TryGetValue(trigger.EventName, out var watcher) && watcher == sender)
                            {
                                // The last trigger time is stored before the plugin event is
                                // raised, so it is already written even if raising the event
                                // throws.
                                _dataAccess.UpdateLastTriggerTime(trigger.EventName);
                                _agent.RaiseEvent(trigger.EventName, this, new EventManagerArgs(null), true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so the remaining triggers are not checked for this
                // record; nothing is rethrown into the watcher.
                this.Logger.Error("Error occurred while processing Watcher_EventRecordWritten :  " + ex.Message);
            }
        }
        #endregion
    }
}
