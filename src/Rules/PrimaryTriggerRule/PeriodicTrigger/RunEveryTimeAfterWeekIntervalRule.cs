/*
 * Computes the next run of a weekly schedule set at a fixed weekday and time of day. On
 * registration it finds the next date on or after today that falls on the requested weekday and
 * combines it with the requested time. When there is no request, it moves the stored time on by
 * exactly seven days.
 */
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
    /// This class contains methods executing logic for RunEveryTimeAfterWeekIntervalRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunEveryTimeAfterWeekIntervalRule : BasePrimaryTrigger
    {
        /// <summary>
        /// Kept separately from the base class so this override can read and write trigger
        /// criteria.
        /// </summary>
        private readonly ISchedulerDataAccess _dataAccess;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunEveryTimeAfterWeekIntervalRule));

        /// <summary>
        /// Constructor for RunEveryTimeAfterWeekIntervalRule
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        public RunEveryTimeAfterWeekIntervalRule(ISchedulerDataAccess dataAccess, ISecondaryTriggerManager secondaryTriggerManager) : 
            base(dataAccess, secondaryTriggerManager) 
        {
            _dataAccess = dataAccess;
        }

        /// <summary>
        /// Calculates and stores the next trigger time for the event
        /// </summary>
        /// <param name="registerRequest"></param>
        /// <param name="eventName"></param>

        public override void UpdateNextTriggerTime(SchedulerConfiguration registerRequest, string eventName)
        {
            try
            {
                // Only the first trigger with this event name is used; if none is found, nothing
                // is stored.
                var nextTrigger = _dataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);
                if (nextTrigger != null)
                {
                    if (registerRequest is not null)
                    {
                        // Both weekdays are cast to int, where Sunday is 0 and Saturday is 6. For
                        // example, a Saturday request (6) on a Tuesday (2) gives diff 4.
                        int diff = (int)registerRequest.DayOfWeek - (int)DateTime.Now.DayOfWeek;
                        DateTime nextDate;
                        // A diff of 0 means today is used, even when the requested time of day has
                        // already passed.
                        if (diff >= 0)
                        {
                            nextDate = DateTime.Now.AddDays(diff);
                        }
                        else
                        {
                            // A negative diff wraps into the next week; for example, a Monday
                            // request (1) on a Friday (5) gives 7 - 4 = 3 days ahead.
                            nextDate = DateTime.Now.AddDays(7 + diff);
                        }
                        // Only the requested hour, minute and second are taken from TimeOfTheDay,
                        // and its date part is ignored.
                        nextTrigger.NextTriggerTime = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, registerRequest.TimeOfTheDay.Hour,
                            registerRequest.TimeOfTheDay.Minute, registerRequest.TimeOfTheDay.Second).ToUnixTimeStamp();
                    }
                    else if (nextTrigger.NextTriggerTime != 0)
                    {
                        // A zero timestamp means no time is set, so it is left as zero; any other
                        // stored value moves one week on.
                        nextTrigger.NextTriggerTime = nextTrigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp().AddDays(7).ToUnixTimeStamp();
                    }
                    // The trigger is written back in every case, even when nothing changed.
                    _dataAccess.UpdateNextTriggerTime(nextTrigger);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failed update leaves the stored time
                // as it was.
                this.Logger.Error("Error occurred while updating next time for " + eventName + " : " + ex.Message);
            }
        }
    }
}
