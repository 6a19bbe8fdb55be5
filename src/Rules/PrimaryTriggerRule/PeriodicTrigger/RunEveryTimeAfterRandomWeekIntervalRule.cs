/*
 * Computes the next run of a weekly schedule whose weekday and time are picked at random. On
 * registration it picks a weekday, hour and minute, writes them back into the request and stores
 * the next date on or after today with that weekday. Without a request it moves the stored time on
 * by seven days.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.DomainModel;
using System.Security.Cryptography;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger
{
    /// <summary>
    /// This class contains methods executing logic for RunEveryTimeAfterRandomWeekIntervalRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunEveryTimeAfterRandomWeekIntervalRule : BasePrimaryTrigger
    {
        /// <summary>
        /// Kept separately from the base class so this override can read and write trigger
        /// criteria.
        /// </summary>
        private readonly ISchedulerDataAccess _dataAccess;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunEveryTimeAfterRandomWeekIntervalRule));

        /// <summary>
        /// Constructor for RunEveryTimeAfterRandomWeekIntervalRule
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        public RunEveryTimeAfterRandomWeekIntervalRule(ISchedulerDataAccess dataAccess, ISecondaryTriggerManager secondaryTriggerManager) : base(dataAccess, secondaryTriggerManager)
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
                // Only the first trigger with this event name is used; if there is none, nothing
                // is written.
                var nextTrigger = _dataAccess.GetScheduleTriggerCriteria().FirstOrDefault(x => x.EventName == eventName);
                if (nextTrigger != null)
                {
                    // A request means a new registration, so a fresh random slot is drawn; a null
                    // request means advancing an existing schedule.
                    if (registerRequest is not null)
                    {
                        // The upper bound is excluded, so this yields 0 to 5, which cast to
                        // DayOfWeek is Sunday through Friday.
                        var day = RandomNumberGenerator.GetInt32(0, 6);
                        // Hours 9 to 21 can be drawn, so the run starts between 09:00 and 21:58.
                        var hour = RandomNumberGenerator.GetInt32(9, 22);
                        // Minutes 1 to 58 can be drawn, and seconds are fixed at zero below.
                        var min = RandomNumberGenerator.GetInt32(1, 59);
                        // The chosen weekday and time are written into the caller's request
                        // object, so the caller can see the slot that was picked.
                        registerRequest.DayOfWeek = (DayOfWeek)day;
                        registerRequest.TimeOfTheDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, min, 00);
                        // For example, if the chosen day is Monday (1) and today is Wednesday (3),
                        // diff is -2 and the run falls 5 days ahead. A diff of 0 means today, even
                        // if the chosen time has already passed.
                        int diff = registerRequest.DayOfWeek - DateTime.Now.DayOfWeek;
                        DateTime nextDate;
                        if (diff >= 0)
                        {
                            nextDate = DateTime.Now.AddDays(diff);
                        }
                        else
                        {
                            nextDate = DateTime.Now.AddDays(7 + diff);
                        }
                        // The date part comes from nextDate and the time part from the chosen
                        // time, and the result is stored as a Unix timestamp.
                        nextTrigger.NextTriggerTime = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, registerRequest.TimeOfTheDay.Hour,
                            registerRequest.TimeOfTheDay.Minute, registerRequest.TimeOfTheDay.Second).ToUnixTimeStamp();
                    }
                    else if (nextTrigger.NextTriggerTime != 0)
                    {
                        // A zero timestamp means no time is set, so it is left as zero; any other
                        // stored value moves exactly one week on.
                        nextTrigger.NextTriggerTime = nextTrigger.NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp().AddDays(7).ToUnixTimeStamp();
                    }
                    // The trigger is written back even when neither branch changed it.
                    _dataAccess.UpdateNextTriggerTime(nextTrigger);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error occurred while updating next time for " + eventName + " : " + ex.Message);
            }
        }
    }
}
