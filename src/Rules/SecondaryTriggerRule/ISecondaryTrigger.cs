using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    /// <summary>
    /// Secondary Trigger implementation interface.
    /// </summary>
    public interface ISecondaryTrigger
    {
        /// <summary>
        /// To Execute the rule
        /// </summary>
        /// <param name="trigger"></param>
        bool Execute(SecondaryTrigger trigger);
    }

    /// <summary>
    /// Secondary Trigger Manager interface
    /// </summary>
    public interface ISecondaryTriggerManager
    {
        /// <summary>
        /// Manage the secondary condition execution
        /// </summary>
        /// <param name="primaryTrigger"></param>
        /// <returns></returns>
        bool SecondaryTriggerExecution(PrimaryTrigger primaryTrigger);
    }
}
