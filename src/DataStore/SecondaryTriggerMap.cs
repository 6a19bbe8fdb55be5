using FluentNHibernate.Mapping;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.DataStore
{
    /// <summary>
    /// To map the database fields for secondary trigger
    /// </summary>
    public class SecondaryTriggerMap : ClassMap<SecondaryTrigger>
    {
        public SecondaryTriggerMap()
        {
            Id(x => x.Id);
            Map(x => x.SecondaryTriggercondition);
            Map(x => x.DiskSpace);
            // Loaded eagerly so a secondary row's parent is usable outside the session.
            References(x => x.PrimaryTrigger).Not.LazyLoad();
        }
    }
}
