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
    /// This class contains methods executing logic for RunOnNetworkConnectedRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunOnNetworkConnectedRule : IPrimaryEventTrigger
    {
        #region Private fields
        private readonly INetworkConnectionChecker _networkConnectionChecker;
        private readonly ISecondaryTriggerManager _secondaryTriggerManager;
        private readonly ISchedulerDataAccess _dataAccess;
        private readonly IAgent _agent;
        #endregion


        #region Private Members
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunOnNetworkConnectedRule));
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for RunOnNetworkConnectedRule
        /// </summary>
        /// <param name="networkConnectionChecker"></param>
        /// <param name="schedulerDataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        /// <param name="agent"></param>
        public RunOnNetworkConnectedRule(INetworkConnectionChecker networkConnectionChecker, ISchedulerDataAccess schedulerDataAccess, 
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
            _networkConnectionChecker.StartListeningNetworkStatus(true);
            // Both network rules share the checker's event; the true argument is the only
            // difference from RunOnNetworkStatusChangeRule.
            _networkConnectionChecker.OnNetworkStausChanged -= NetworkStausChangedHandler;
            _networkConnectionChecker.OnNetworkStausChanged += NetworkStausChangedHandler;
        }

        /// <summary>
        /// UnSubscribe to NetworkStausChangedHandler events.
        /// </summary>
        /// <param name="eventName"></param>

        public void UnSubscribe(string eventName)
        {
            this.Logger.Debug("UnSubscribe RunOnNetworkConnectedRule");
            // Unsubscribing ignores eventName and always detaches the whole handler.
            if (_networkConnectionChecker is not null)
            {
                _networkConnectionChecker.OnNetworkStausChanged -= NetworkStausChangedHandler;
            }
        }

        /// <summary>
        /// Check network status is changed to network available, evaluate secondary trigger condition and execute plugins.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="networkStatus"></param>
        private void NetworkStausChangedHandler(object sender, NetworkStatus networkStatus)
        {
            try
            {
                this.Logger.Debug("Checking network status");

                // if Network status is changed to network available
                if (networkStatus == NetworkStatus.Available)
                {

                    // Triggers are filtered by condition, then by secondary conditions, so only
                    // triggers that pass both fire, each once per status change.
                    foreach (var eventName in _dataAccess.GetScheduleTriggerCriteria().Where(x => x.PrimaryTriggercondition ==
                    PrimaryTriggerCondition.RunOnNetworkConnected.ToString()).Where(x => _secondaryTriggerManager.SecondaryTriggerExecution(x))
                        .Select(x => x.EventName))
                    {
                        // The time is recorded before raising the event, so a failing plugin still
                        // counts as triggered.
                        _dataAccess.UpdateLastTriggerTime(eventName);

                        //Call agent event manager to load the plugin based on event.
                        _agent.RaiseEvent(eventName, this, new EventManagerArgs(null), true);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("An error occurred while checking network status : " + ex.Message);
            }

        }
    }
}
