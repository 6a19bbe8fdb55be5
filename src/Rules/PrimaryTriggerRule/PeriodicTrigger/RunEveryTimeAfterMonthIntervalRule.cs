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
    /// This class contains methods executing logic for RunEveryTimeAfterMonthIntervalRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunEveryTimeAfterMonthIntervalRule : BasePrimaryTrigger
    {
        private readonly ISchedulerDataAccess _dataAccess;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunEveryTimeAfterMonthIntervalRule));

        /// <summary>
        /// Constructor for RunEveryTimeAfterMonthIntervalRule
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        public RunEveryTimeAfterMonthIntervalRule(ISchedulerDataAccess dataAccess, ISecondaryTriggerManager secondaryTriggerManager) :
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
                var nextTrigger = _dataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);
                if (nextTrigger != null)
                {
                    if (registerRequest is not null)
                    {
                        // This month when the day is today or later, else next month; the time of
                        // day comes from the request.
                        DateTime month = DateTime.Now;
                        if (registerRequest.DayOfMonth < month.Day)
                        {
                            month = month.AddMonths(1);
                        }
                        nextTrigger.NextTriggerTime = DayOfMonth(month, registerRequest.DayOfMonth, registerRequest.TimeOfTheDay).ToUnixTimeStamp();
                    }
                    else if (nextTrigger.NextTriggerTime != 0)
                    {
                        // Later runs take the next month at the stored day, keeping the time of day.
                        DateTime previous = nextTrigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp();
                        nextTrigger.NextTriggerTime = DayOfMonth(previous.AddMonths(1), nextTrigger.DayOfMonth, previous).ToUnixTimeStamp();
                    }
                    _dataAccess.UpdateNextTriggerTime(nextTrigger);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error occurred while updating next time for " + eventName + " : " + ex.Message);
            }
        }

        /// <summary>
        /// The given day of the month, or its last day when the month is shorter, at the given time of day
        /// </summary>
        private static DateTime DayOfMonth(DateTime month, int dayOfMonth, DateTime timeOfTheDay)
        {
            int day = Math.Min(dayOfMonth, DateTime.DaysInMonth(month.Year, month.Month));
            return new DateTime(month.Year, month.Month, day, timeOfTheDay.Hour, timeOfTheDay.Minute, timeOfTheDay.Second);
        }
    }
}
