/*
 * Defines a rule that only forwards its data access and secondary trigger manager to
 * BasePrimaryTrigger and adds no logic of its own, so all its scheduling and execution behaviour
 * comes from that base class.
 */
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger
{
    /// <summary>
    /// This class contains methods executing logic for RunEveryTimeAfterTimeIntervalRule
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunEveryTimeAfterTimeIntervalRule : BasePrimaryTrigger
    {
        public RunEveryTimeAfterTimeIntervalRule(ISchedulerDataAccess dataAccess, ISecondaryTriggerManager secondaryTriggerManager) :
            base(dataAccess, secondaryTriggerManager) { }
    }
}
