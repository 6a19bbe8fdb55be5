/*
 * Raises the scheduler events whose primary condition is OnSessionChange when a user logs on or a
 * console session connects. Initialize adds a handler to the agent's "OnUserSessionChange" event,
 * which OnSystemUnlockRule also listens to. The handler loads all stored triggers and keeps those
 * with this condition whose secondary conditions pass. For each one it records LastTriggerTime and
 * then raises the event by name through the agent. Failures in subscribing, unsubscribing and
 * handling are logged and not rethrown.
 */
using Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using System;
using System.ServiceProcess;
using System.Linq;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.EventTrigger
{
    /// <summary>
    /// Rule implementation how a session change trigger should work
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OnSessionChangeRule : IPrimaryEventTrigger
    {
        private readonly ISecondaryTriggerManager _secondaryTriggerManager;
        private readonly ISchedulerDataAccess _dataAccess;
        private readonly IAgent _agent;

        /// <summary>
        /// ILogger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OnSessionChangeRule));

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="schedulerDataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        /// <param name="agent"></param>
        public OnSessionChangeRule(ISchedulerDataAccess schedulerDataAccess, ISecondaryTriggerManager secondaryTriggerManager, IAgent agent)
        {
            _secondaryTriggerManager = secondaryTriggerManager;
            _dataAccess = schedulerDataAccess;
            _agent = agent;
        }

        /// <summary>
        /// To initialize the scheduler session change trigger rule.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // The event name and handler must match the ones used in UnSubscribe, or the
                // handler will not be removed.
                _agent.RegisterForEvent("OnUserSessionChange", SystemEvents_SessionSwitch);
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while initializing OnSessionChangeRule : {ex.Message}");
            }
        }

        /// <summary>
        /// To unSubscribe the registered event
        /// </summary>
        public void UnSubscribe(string eventName)
        {
            try
            {
                // Only this rule's own handler is removed, and the eventName argument is ignored.
                _agent.UnregisterForEvent("OnUserSessionChange", SystemEvents_SessionSwitch);
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while unSubscribing OnSessionChangeRule : {ex.Message}");
            }
        }

        /// <summary>
        /// To perform actions when a session logon or console connect happens
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SystemEvents_SessionSwitch(object sender, EventManagerArgs e)
        {
            Logger.Debug("Processing OnSessionChange event");
            try
            {
                // e.Tag is unboxed to SessionChangeReason, so a null Tag or a Tag of another type
                // throws and ends in the catch below. Unlock, lock, logoff and other reasons are
                // ignored here.
                if ((SessionChangeReason)e.Tag == SessionChangeReason.SessionLogon || (SessionChangeReason)e.Tag == SessionChangeReason.ConsoleConnect)
                {
                    // The trigger list is fetched once when the query is built, so a null result
                    // throws here. The where clause runs lazily inside the foreach, and the
                    // condition text is compared first, so secondary checks run only for
                    // OnSessionChange rows.
                    var properties = (from primaryTrigger in _dataAccess.GetScheduleTriggerCriteria()
                                      where primaryTrigger.PrimaryTriggercondition == DomainModel.PrimaryTriggerCondition.OnSessionChange.ToString() &&
                                    _secondaryTriggerManager.SecondaryTriggerExecution(primaryTrigger)
                                      select primaryTrigger.EventName);

                    foreach (string eventName in properties)
                    {
                        // LastTriggerTime is saved before the event is raised. Its result is not
                        // checked, so the event is raised even if the update returned false.
                        _dataAccess.UpdateLastTriggerTime(eventName);
                        Logger.Info("Triggering OnSessionChange event");
                        // An exception from RaiseEvent leaves the loop, and the remaining matching
                        // events are not raised for this session change.
                        _agent.RaiseEvent(eventName, this, new EventManagerArgs(), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while processing SessionChange event : {ex.Message}");
            }
        }
    }
}
