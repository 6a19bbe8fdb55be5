namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.EventTrigger
{
    /// <summary>
    /// Primary event trigger initialization and unsubscribe
    /// </summary>
    public interface IPrimaryEventTrigger
    {
        /// <summary>
        /// To initialize the scheduler event trigger rule.
        /// </summary>
        void Initialize();

        /// <summary>
        /// To unSubscribe the registered event
        /// </summary>
        /// <param name="eventName"></param>
        void UnSubscribe(string eventName);
    }
}
