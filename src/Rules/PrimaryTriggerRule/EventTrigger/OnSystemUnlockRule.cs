/*
 * Raises the scheduler events whose primary condition is OnSystemUnlock when a session is
 * unlocked. It listens to the same agent event, "OnUserSessionChange", as OnSessionChangeRule, and
 * ignores every reason except SessionUnlock. For each stored trigger with this condition whose
 * secondary conditions pass, the handler saves LastTriggerTime and then raises the trigger's event
 * name through the agent. Errors in subscribing, unsubscribing and handling are logged and
 * swallowed.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using System;
using System.Linq;
using System.ServiceProcess;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.EventTrigger
{
    /// <summary>
    /// Rule implementation how a system unlock trigger should work
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OnSystemUnlockRule : IPrimaryEventTrigger
    {
        private readonly ISecondaryTriggerManager _secondaryTriggerManager;
        private readonly ISchedulerDataAccess _dataAccess;
        private readonly IAgent _agent;

        /// <summary>
        /// ILogger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OnSystemUnlockRule));

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="schedulerDataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        /// <param name="agent"></param>
        public OnSystemUnlockRule(ISchedulerDataAccess schedulerDataAccess, ISecondaryTriggerManager secondaryTriggerManager, IAgent agent)
        {
            _secondaryTriggerManager = secondaryTriggerManager;
            _dataAccess = schedulerDataAccess;
            _agent = agent;
        }

        /// <summary>
        /// To initialize the scheduler system unlock trigger rule.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // UnSubscribe removes the handler only when it passes this same event name and
                // method.
                _agent.RegisterForEvent("OnUserSessionChange", SystemEvents_SessionSwitch);
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while initializing OnSystemUnlockRule : {ex.Message}");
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
                Logger.Error($"An error occurred while initializing OnSystemUnlockRule : {ex.Message}");
            }
        }

        /// <summary>
        /// To perform actions when system unlock happens
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SystemEvents_SessionSwitch(object sender, EventManagerArgs e)
        {
            Logger.Debug("Processing system unlock event");
            try
            {
                // The unboxing cast throws on a null Tag or a Tag of another type, and the catch
                // below logs it. Logon and console connect are left to OnSessionChangeRule.
                if ((SessionChangeReason)e.Tag == SessionChangeReason.SessionUnlock)
                {
                    // GetScheduleTriggerCriteria is called once, when the query is built, and a
                    // null return throws at that point. Filtering happens lazily during the loop,
                    // and SecondaryTriggerExecution runs only for rows whose condition text is
                    // OnSystemUnlock.
                    var properties = (from primaryTrigger in _dataAccess.GetScheduleTriggerCriteria()
                                      where primaryTrigger.PrimaryTriggercondition == DomainModel.PrimaryTriggerCondition.OnSystemUnlock.ToString() &&
                                    _secondaryTriggerManager.SecondaryTriggerExecution(primaryTrigger)
                                      select primaryTrigger.EventName);

                    foreach (string eventName in properties)
                    {
                        // The timestamp is written first and its result is ignored, so a failed
                        // update does not stop the event.
                        _dataAccess.UpdateLastTriggerTime(eventName);
                        Logger.Info("Triggering system unlock event");
                        // If raising one event throws, the loop stops, and any later matching
                        // events are skipped for this unlock.
                        _agent.RaiseEvent(eventName, this, new EventManagerArgs(), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while processing system unlock event : {ex.Message}");
            }
        }
    }
}
