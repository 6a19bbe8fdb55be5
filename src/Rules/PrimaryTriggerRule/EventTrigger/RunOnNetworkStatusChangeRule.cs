/*
 * Runs every stored RunOnNetworkStatusChange schedule each time the network checker reports a
 * status change, whatever the new status is. Initialize starts the checker listening and attaches
 * the handler, UnSubscribe detaches it, and the handler fires each trigger whose secondary
 * condition holds.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Linq;
using System.Runtime.Versioning;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.EventTrigger
{
    /// <summary>
    /// This class contains methods executing logic for RunOnNetworkStatusChangeRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunOnNetworkStatusChangeRule : IPrimaryEventTrigger
    {
        #region Private fields
        /// <summary>
        /// The network checker is the only event source for this rule; the class never disposes it
        /// or stops it listening.
        /// </summary>
        private readonly INetworkConnectionChecker _networkConnectionChecker;
        private readonly ISecondaryTriggerManager _secondaryTriggerManager;
        private readonly ISchedulerDataAccess _dataAccess;
        private readonly IAgent _agent;

        #endregion

        #region Private Members
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunOnNetworkStatusChangeRule));
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for RunOnNetworkStatusChangeRule
        /// </summary>
        /// <param name="networkConnectionChecker"></param>
        /// <param name="schedulerDataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        /// <param name="agent"></param>
        public RunOnNetworkStatusChangeRule(INetworkConnectionChecker networkConnectionChecker, ISchedulerDataAccess schedulerDataAccess,
            ISecondaryTriggerManager secondaryTriggerManager, IAgent agent)
        {
            _networkConnectionChecker = networkConnectionChecker;
            _secondaryTriggerManager = secondaryTriggerManager;
            _dataAccess = schedulerDataAccess;
            _agent = agent;
        }
        #endregion

        /// <summary>
        /// Init event handler and register to NetworkStausChangedHandler.
        /// </summary>
        public void Initialize()
        {
            //Register event handler for network status
            _networkConnectionChecker.StartListeningNetworkStatus(false);
            // Detaching before attaching keeps a single subscription when Initialize is called
            // more than once, because removing a handler that is not attached does nothing.
            _networkConnectionChecker.OnNetworkStausChanged -= NetworkStausChangedHandler;
            _networkConnectionChecker.OnNetworkStausChanged += NetworkStausChangedHandler;
        }

        /// <summary>
        /// UnSubscribe to NetworkStausChangedHandler events.
        /// </summary>
        /// <param name="eventName"></param>
        public void UnSubscribe(string eventName)
        {
            this.Logger.Debug("UnSubscribe RunOnNetworkStatusChangeRule");
            // Only the handler is removed; the listening started in Initialize is left running.
            if (_networkConnectionChecker is not null)
            {
                // The eventName argument is not used, so every call removes the one handler this
                // rule attached.
                _networkConnectionChecker.OnNetworkStausChanged -= NetworkStausChangedHandler;
            }
        }

        /// <summary>
        /// execute plugin when the scheduler service starts or network status changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="networkStatus"></param>
        private void NetworkStausChangedHandler(object sender, NetworkStatus networkStatus)
        {
            // Unlike a check for one status, the networkStatus value is never read, so both a loss
            // and a return of the network fire the triggers.
            this.Logger.Debug("Checking network status");
            try
            {
                // The triggers are filtered by their stored condition name, then by the secondary
                // condition. Only the event names of the triggers that pass are enumerated.
                foreach (var eventName in _dataAccess.GetScheduleTriggerCriteria().Where(x => x.PrimaryTriggercondition ==
                    PrimaryTriggerCondition.RunOnNetworkStatusChange.ToString()).Where(x => _secondaryTriggerManager.SecondaryTriggerExecution(x))
                        .Select(x => x.EventName))
                {
                    // The last trigger time is saved before the plugin event is raised for the
                    // same name.
                    _dataAccess.UpdateLastTriggerTime(eventName);

                    //Call agent event manager to load the plugin based on event.
                    _agent.RaiseEvent(eventName, this, new EventManagerArgs(null), true);
                }
            }
            catch (Exception ex)
            {
                // An exception in the store, in the secondary check or in the agent ends the loop,
                // so the remaining triggers are skipped for this change.
                this.Logger.Error("An error occurred while checking network status : " + ex.Message);
            }
        }
    }
}
