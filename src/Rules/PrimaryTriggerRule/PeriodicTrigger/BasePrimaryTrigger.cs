using System;
using System.Linq;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using Torritix.DordeTor.Client.Utilities;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger
{
    /// <summary>
    /// Base of the periodic rules: a schedule that runs every TimeIntervalInMinutes
    /// </summary>
    [SupportedOSPlatform("windows")]
    public abstract class BasePrimaryTrigger : IPrimaryPeriodicTrigger
    {
        #region Private fields
        private readonly ISchedulerDataAccess _dataAccess;
        private readonly ISecondaryTriggerManager _secondaryTriggerManager;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(BasePrimaryTrigger));
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for BasePrimaryTrigger
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        protected BasePrimaryTrigger(ISchedulerDataAccess dataAccess, ISecondaryTriggerManager secondaryTriggerManager)
        {
            _dataAccess = dataAccess;
            _secondaryTriggerManager = secondaryTriggerManager;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Checks whether the trigger is due; a due trigger has its next time moved on and is raised
        /// when it is not missed by more than its expiry and its secondary conditions pass.
        /// </summary>
        /// <param name="trigger"></param>
        /// <returns>True when the event is to be raised</returns>
        public virtual bool Execute(PrimaryTrigger trigger)
        {
            try
            {
                // A trigger without a next time has not been scheduled yet.
                if (trigger.NextTriggerTime == 0)
                {
                    return false;
                }
                DateTime nextTriggerTime = trigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp();
                if (DateTime.Now < nextTriggerTime)
                {
                    return false;
                }
                UpdateNextTriggerTime(null, trigger.EventName);
                if (trigger.ExpiryHours > 0 && DateTime.Now > nextTriggerTime.AddMinutes(Convert.ToDouble(trigger.ExpiryHours * 60)))
                {
                    this.Logger.Debug($"Trigger {trigger.EventName} missed its run on {nextTriggerTime} by more than {trigger.ExpiryHours} hours.");
                    return false;
                }
                return _secondaryTriggerManager.SecondaryTriggerExecution(trigger);
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error occurred while executing " + GetType().Name + " : " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Calculates and stores the next trigger time for the event
        /// </summary>
        /// <param name="registerRequest"></param>
        /// <param name="eventName"></param>
        public virtual void UpdateNextTriggerTime(SchedulerConfiguration registerRequest, string eventName)
        {
            try
            {
                var nextTrigger = _dataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);
                if (nextTrigger != null)
                {
                    if (registerRequest is not null)
                    {
                        // A new registration counts the interval from now.
                        nextTrigger.NextTriggerTime = DateTime.Now.AddMinutes(registerRequest.TimeIntervalInMinutes).ToUnixTimeStamp();
                    }
                    else if (nextTrigger.NextTriggerTime != 0)
                    {
                        // Later runs count from the previous scheduled time, not from now.
                        nextTrigger.NextTriggerTime = nextTrigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp().AddMinutes(nextTrigger.TimeIntervalInMinutes).ToUnixTimeStamp();
                    }
                    _dataAccess.UpdateNextTriggerTime(nextTrigger);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error occurred while updating next time for " + eventName + " : " + ex.Message);
            }
        }
        #endregion
    }
}
