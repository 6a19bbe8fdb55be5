/*
 * Checks how the Scheduler computes and advances the next run of time-based schedules. Tests
 * register through Host, often rewind the stored next time with SetNextTriggerTime so a schedule
 * is due, attach listeners, then run scans by hand and inspect the raises and the stored trigger.
 * The base class clears the store, the busy flag and the alerts first, so event names may repeat
 * across tests.
 */
using System;
using System.Linq;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Utilities;
using Xunit;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Tests
{
    public class PeriodicTests : HostTest
    {
        private static readonly DateTime TenOClock = new DateTime(2000, 1, 1, 10, 15, 30);

        /// <summary>
        /// Sets the interval, time of day, weekday, month day and random day bounds together so one
        /// request serves every condition. Both random bounds are 2, and the random-time condition
        /// is expected exactly two days after its base time.
        /// </summary>
        private static SchedulerConfiguration Request(PrimaryTriggerCondition condition, int interval = 30) => new SchedulerConfiguration
        {
            PrimaryTriggerCondition = condition,
            TimeIntervalInMinutes = interval,
            TimeOfTheDay = TenOClock,
            DayOfWeek = DayOfWeek.Wednesday,
            DayOfMonth = 31,
            LowerRandomNumberInDay = 2,
            UpperRandomNumberInDay = 2
        };

        /// <summary>
        /// Throws if nothing is stored under the name, because Stored then returns null.
        /// </summary>
        private static DateTime Next(string eventName) => Host.Stored(eventName).NextTriggerTime.ConvertToSystemDateTimeFromUnixTimeStamp();

        [Fact]
        public void RegistrationStoresTheNextTimeOfEachCondition()
        {
            // Widened by a second on each side so that a next time computed at any moment of
            // registration still fits the window after its round trip through a timestamp.
            DateTime before = DateTime.Now.AddSeconds(-1);
            foreach (var condition in new[] { PrimaryTriggerCondition.RunEveryTimeAfterTimeInterval, PrimaryTriggerCondition.RunOneTimeAfterTimeInterval,
                PrimaryTriggerCondition.RunEveryTimeAtParticularTimeOftheDay, PrimaryTriggerCondition.RunEveryTimeAfterWeekInterval,
                PrimaryTriggerCondition.RunEveryTimeAfterMonthInterval, PrimaryTriggerCondition.RunEveryTimeAfterRandomWeekInterval,
                PrimaryTriggerCondition.RunEveryTimeAfterRandomTimeInterval })
            {
                Assert.True(Host.Register(condition.ToString(), Request(condition)));
            }
            DateTime after = DateTime.Now.AddSeconds(1);

            foreach (var name in new[] { "RunEveryTimeAfterTimeInterval", "RunOneTimeAfterTimeInterval" })
            {
                Assert.InRange(Next(name), before.AddMinutes(30), after.AddMinutes(30));
            }
            Assert.InRange(Next("RunEveryTimeAfterRandomTimeInterval"), before.AddDays(2), after.AddDays(2));

            DateTime atTime = Next("RunEveryTimeAtParticularTimeOftheDay");
            Assert.Equal(TenOClock.TimeOfDay, atTime.TimeOfDay);
            // The date must be the registration day itself, so the time of day is expected on
            // today even if that time has already passed.
            Assert.InRange(atTime.Date, before.Date, after.Date);

            DateTime week = Next("RunEveryTimeAfterWeekInterval");
            Assert.Equal((DayOfWeek.Wednesday, TenOClock.TimeOfDay), (week.DayOfWeek, week.TimeOfDay));
            Assert.InRange(week.Date, before.Date, after.Date.AddDays(6));

            // Day 31 is never before today, so this month's last day is taken.
            DateTime month = Next("RunEveryTimeAfterMonthInterval");
            Assert.Equal(TenOClock.TimeOfDay, month.TimeOfDay);
            Assert.Equal(DateTime.DaysInMonth(month.Year, month.Month), month.Day);
            // Either month of the window is accepted, in case registration straddles a month
            // change.
            Assert.Contains((month.Year, month.Month), new[] { (before.Year, before.Month), (after.Year, after.Month) });

            DateTime randomWeek = Next("RunEveryTimeAfterRandomWeekInterval");
            // The random week pick is expected on any weekday but Saturday, between hours 9 and 21
            // and minutes 1 and 58, within the coming week.
            Assert.NotEqual(DayOfWeek.Saturday, randomWeek.DayOfWeek);
            Assert.InRange(randomWeek.Hour, 9, 21);
            Assert.InRange(randomWeek.Minute, 1, 58);
            Assert.InRange(randomWeek.Date, before.Date, after.Date.AddDays(6));
        }

        [Fact]
        public void DueSchedulesAreRaisedOnceAndSteppedFromTheirPreviousTime()
        {
            // A fixed previous time on a 31st, which the scan must find due; the monthly step then
            // shows clamping to the 28th of the following month.
            var previous = new DateTime(2026, 1, 31, 10, 15, 30);
            // The one-time condition is left out because it is removed after raising; it has its
            // own test below.
            var expected = new (PrimaryTriggerCondition Condition, DateTime Next)[]
            {
                (PrimaryTriggerCondition.RunEveryTimeAfterTimeInterval, previous.AddMinutes(30)),
                (PrimaryTriggerCondition.RunEveryTimeAtParticularTimeOftheDay, previous.AddDays(1)),
                (PrimaryTriggerCondition.RunEveryTimeAfterWeekInterval, previous.AddDays(7)),
                (PrimaryTriggerCondition.RunEveryTimeAfterMonthInterval, new DateTime(2026, 2, 28, 10, 15, 30)),
                (PrimaryTriggerCondition.RunEveryTimeAfterRandomWeekInterval, previous.AddDays(7)),
                (PrimaryTriggerCondition.RunEveryTimeAfterRandomTimeInterval, previous.AddDays(2)),
            };
            foreach (var (condition, _) in expected)
            {
                Assert.True(Host.Register(condition.ToString(), Request(condition)));
                // Rewound only after registering, since registration stores its own fresh next
                // time.
                Host.SetNextTriggerTime(condition.ToString(), previous);
            }
            // Keeps its registered next time, 30 minutes ahead, so it is not due and serves as a
            // control.
            Assert.True(Host.Register("notDue", Request(PrimaryTriggerCondition.RunEveryTimeAfterTimeInterval)));
            var raised = Host.Listen("notDue");
            var raisedDue = expected.Select(x => Host.Listen(x.Condition.ToString())).ToList();

            Host.Scan();

            Assert.Empty(raised);
            Assert.Equal(0, Host.Stored("notDue").LastTriggerTime);
            for (int i = 0; i < expected.Length; i++)
            {
                string name = expected[i].Condition.ToString();
                Assert.Single(raisedDue[i]);
                // Stepped one period from the previous next time rather than from now, with a
                // single step per scan.
                Assert.Equal(expected[i].Next, Next(name));
                Assert.NotEqual(0, Host.Stored(name).LastTriggerTime);
            }
        }

        [Fact]
        public void DueScheduleWhoseSecondaryConditionFailsIsNotRaisedButMovesOn()
        {
            var request = Request(PrimaryTriggerCondition.RunEveryTimeAfterTimeInterval);
            request.SecondaryTriggerConditions = [SecondaryTriggerCondition.RunWhenDordeTorNotBusy];
            Assert.True(Host.Register("busy", request));
            DateTime previous = DateTime.Now.AddMinutes(-1);
            Host.SetNextTriggerTime("busy", previous);
            var raised = Host.Listen("busy");
            // Set busy only now, so the RunWhenDordeTorNotBusy rule fails during the scan alone.
            Host.DataStore.IsBusy = true;

            Host.Scan();

            Assert.Empty(raised);
            // The failed run still moves the next time 30 minutes on from the previous one instead
            // of leaving the schedule due.
            Assert.Equal(previous.AddMinutes(30).ToUnixTimeStamp(), Host.Stored("busy").NextTriggerTime);
        }

        [Fact]
        public void OneTimeScheduleIsRaisedOnceAndRemoved()
        {
            // A one-hour expiry, with the next time a minute past, keeps this run within its
            // expiry.
            Assert.True(Host.Register("once", Request(PrimaryTriggerCondition.RunOneTimeAfterTimeInterval), 1));
            Host.SetNextTriggerTime("once", DateTime.Now.AddMinutes(-1));
            var raised = Host.Listen("once");

            Host.Scan();
            // The second scan must raise nothing, as the schedule is gone after the first.
            Host.Scan();

            Assert.Single(raised);
            Assert.False(Host.Scheduler.IsScheduledCriteriaAvailableAsync("once").Result);
        }

        [Fact]
        public void RunMissedByMoreThanItsExpiryIsNotRaised()
        {
            foreach (var condition in new[] { PrimaryTriggerCondition.RunOneTimeAfterTimeInterval, PrimaryTriggerCondition.RunEveryTimeAfterTimeInterval })
            {
                Assert.True(Host.Register(condition.ToString(), Request(condition), 1));
                // Two hours late against a one-hour expiry, so both runs count as missed.
                Host.SetNextTriggerTime(condition.ToString(), DateTime.Now.AddHours(-2));
            }
            var raisedOnce = Host.Listen("RunOneTimeAfterTimeInterval");
            var raisedEvery = Host.Listen("RunEveryTimeAfterTimeInterval");

            Host.Scan();

            Assert.Empty(raisedOnce);
            Assert.Empty(raisedEvery);
            // The missed one-time schedule is not raised, yet it stays stored.
            Assert.True(Host.Scheduler.IsScheduledCriteriaAvailableAsync("RunOneTimeAfterTimeInterval").Result);
        }

        [Fact]
        public void NoneIsRaisedOnEveryScanWhileItsSecondaryConditionsPass()
        {
            // None has no time of its own, so each scan raises it while its secondary conditions
            // pass; the third scan runs while busy and adds nothing.
            var request = Request(PrimaryTriggerCondition.None);
            request.SecondaryTriggerConditions = [SecondaryTriggerCondition.RunWhenDordeTorNotBusy];
            Assert.True(Host.Register("none", request));
            var raised = Host.Listen("none");

            Host.Scan();
            Host.Scan();
            Host.DataStore.IsBusy = true;
            Host.Scan();

            Assert.Equal(2, raised.Count);
        }
    }
}
