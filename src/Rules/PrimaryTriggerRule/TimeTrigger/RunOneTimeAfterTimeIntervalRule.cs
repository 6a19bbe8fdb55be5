using System;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using Torritix.DordeTor.Client.Utilities;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.TimeTrigger
{
    /// <summary>
    /// This class contains methods executing logic for RunOneTimeAfterTimeIntervalRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunOneTimeAfterTimeIntervalRule : BasePrimaryTrigger
    {
        private readonly ISecondaryTriggerManager _secondaryTriggerManager;
        private readonly ISchedulerDataAccess _dataAccess;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunOneTimeAfterTimeIntervalRule));

        /// <summary>
        /// Constructor for RunOneTimeAfterTimeIntervalRule
        /// </summary>
        /// <param name="secondaryTriggerManager"></param>
        /// <param name="dataAccess"></param>
        public RunOneTimeAfterTimeIntervalRule(ISecondaryTriggerManager secondaryTriggerManager, ISchedulerDataAccess dataAccess) : 
            base(dataAccess, secondaryTriggerManager)
        {
            _secondaryTriggerManager = secondaryTriggerManager;
            _dataAccess = dataAccess;
        }

        /// <summary>
        /// Check if the event has secondary trigger condition 
        /// and invoke logic for secondary trigger evaluation
        /// If secondary true - the trigger is removed after execution
        /// else drop
        /// </summary>
        /// <param name="trigger"></param>
        public override bool Execute(PrimaryTrigger trigger)
        {
            try
            {
                this.Logger.Info("Executing RunOneTimeAfterTimeIntervalRule.");
                this.Logger.Info($"Executing EventName -{trigger.EventName} - NextTriggerTime {trigger.NextTriggerTime} -Converted NextTrigger Time {trigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp()}");
                // ExpiryHours is turned into whole minutes, e.g. 1.5 hours gives 90; zero or less
                // means no expiry.
                int plannedExpiryMinutes = Convert.ToInt32(trigger.ExpiryHours * 60);
                DateTime expiryDateTime = trigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp()
                    + new TimeSpan(0, plannedExpiryMinutes, 0);
                // An expiry of zero or less means never expired, whatever the clock says.
                bool hasExpired = plannedExpiryMinutes > 0 && (DateTime.Now > expiryDateTime);

                DateTime nextTrgTime = trigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp();
                // if the trigger time has passed and the trigger has expired, only move its next trigger time
                if ((DateTime.Now >= nextTrgTime) && (hasExpired))
                {
                    this.Logger.Debug($"Trigger {trigger.EventName} has already expired on {expiryDateTime}.");
                    // An expired trigger only has its time moved; it is not removed here and still
                    // reaches the check below.
                    UpdateNextTriggerTime(null, trigger.EventName);
                }
                // execute when last trigger time = zero (0 i.e not yet Triggered) or if the current time is greater than or equals to next trigger time else skip
                if (trigger.LastTriggerTime == 0 && (DateTime.Now >= trigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp()))
                {
                    // if expiry is not set or current time is less than expiry then plugin is executed else skip it
                    if (trigger.NextTriggerTime == 0 || (plannedExpiryMinutes <= 0) || (!hasExpired))
                    {
                        this.Logger.Info("Executing RunOneTimeAfterTimeIntervalRule for event- " + trigger.EventName);
                        // The next time is moved before the secondary check, so a failed check
                        // does not retry at the same time.
                        UpdateNextTriggerTime(null, trigger.EventName);
                        bool triggerSecThenExecutePlugin = _secondaryTriggerManager.SecondaryTriggerExecution(trigger);
                        if (triggerSecThenExecutePlugin)
                        {
                            // The trigger is removed only after its secondary conditions pass,
                            // making it one-shot; otherwise it stays for a later attempt.
                            _dataAccess.RemoveScheduleTriggerCriteria(trigger.EventName);
                        }
                        return triggerSecThenExecutePlugin;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error ocurred while executing RunOneTimeAfterTimeIntervalRule : " + ex.Message);
            }
            return false;
        }
    }
}
