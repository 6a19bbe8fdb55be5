/*
 * Maps PrimaryTrigger to its table for FluentNHibernate, with one column per scalar property and a
 * one-to-many link to the SecondaryTrigger rows. SchedulerDataAccess reads and writes rows through
 * this mapping.
 */
using FluentNHibernate.Mapping;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.DataStore
{
    /// <summary>
    /// To map the database fields for primary trigger
    /// </summary>
    public class PrimaryTriggerMap : ClassMap<PrimaryTrigger>
    {
        public PrimaryTriggerMap()
        {
            Id(x => x.Id);
            Map(x => x.PrimaryTriggercondition);
            // The schema gets a unique key named "EventName", so each event name can have at most
            // one trigger row.
            Map(x => x.EventName).UniqueKey("EventName");
            Map(x => x.TimeIntervalInMinutes);
            Map(x => x.TimeOfTheDay);
            Map(x => x.EventSource);
            Map(x => x.EventId);
            Map(x => x.ExpiryHours);
            Map(x => x.LastTriggerTime);
            Map(x => x.NextTriggerTime);
            Map(x => x.ModifiedTime);
            Map(x => x.LowerRandomNumberInDay);
            Map(x => x.UpperRandomNumberInDay);
            Map(x => x.DayOfWeek);
            Map(x => x.DayOfMonth);
            // Secondary triggers are not lazy-loaded: they are fetched together with their primary
            // trigger, so rule code can read the collection after the load.
            HasMany(x => x.SecondaryTrigger).Cascade.SaveUpdate().Cascade.DeleteOrphan().Not.LazyLoad();
        }
    }
}
