using System;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule
{
    /// <summary>
    /// Rule for a schedule without a primary condition: every scan raises it while its secondary conditions pass
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class NoneRule : BasePrimaryTrigger
    {
        private readonly ISecondaryTriggerManager _secondaryTriggerManager;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(NoneRule));

        /// <summary>
        /// Constructor for NoneRule
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="secondaryTriggerManager"></param>
        public NoneRule(ISchedulerDataAccess dataAccess, ISecondaryTriggerManager secondaryTriggerManager) :
            base(dataAccess, secondaryTriggerManager)
        {
            _secondaryTriggerManager = secondaryTriggerManager;
        }

        /// <summary>
        /// Evaluates only the secondary conditions
        /// </summary>
        /// <param name="trigger"></param>
        public override bool Execute(PrimaryTrigger trigger)
        {
            try
            {
                this.Logger.Debug("Executing NoneRule for event- " + trigger.EventName);
                return _secondaryTriggerManager.SecondaryTriggerExecution(trigger);
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error occurred while executing NoneRule : " + ex.Message);
            }
            return false;
        }
    }
}
