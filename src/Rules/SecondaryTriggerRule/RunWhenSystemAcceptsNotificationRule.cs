using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    /// <summary>
    /// Passes when the user can be shown a notification.
    /// </summary>
    public class RunWhenSystemAcceptsNotificationRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenSystemAcceptsNotificationRule));
        /// <summary>
        /// User presence queries
        /// </summary>
        private readonly IDllImports _dllImports;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dllImports"></param>
        public RunWhenSystemAcceptsNotificationRule(IDllImports dllImports)
        {
            _dllImports = dllImports;
        }

        /// <summary>
        /// Execute method to execute rule parameters
        /// </summary>
        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug("Executing RunWhenSystemAcceptsNotificationRule.");
            try
            {
                return _dllImports.GetNotificationState() == UserNotificationState.AcceptsNotifications;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RunWhenSystemAcceptsNotificationRule : " + ex.Message);
            }
            return false;
        }
    }
}
