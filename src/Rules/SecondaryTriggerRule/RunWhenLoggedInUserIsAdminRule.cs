using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    /// <summary>
    /// Decided entirely by the service window launcher; no exception handling here, so a throw from
    /// the check propagates to the caller.
    /// </summary>
    public class RunWhenLoggedInUserIsAdminRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenLoggedInUserIsAdminRule));
        /// <summary>
        /// Service Window Launcher object
        /// </summary>
        private readonly IServiceWindowLauncher _serviceWindowLauncher;

        /// <summary>
        /// Parameterized constructor containing objects of service window launcher
        /// </summary>
        public RunWhenLoggedInUserIsAdminRule(IServiceWindowLauncher serviceWindowLauncher)
        {
            _serviceWindowLauncher = serviceWindowLauncher;
        }

        /// <summary>
        /// Execute method to execute rule parameters
        /// </summary>
        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug($"Executing RunWhenLoggedInUserIsAdminRule");
            return _serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser();
        }
    }
}
