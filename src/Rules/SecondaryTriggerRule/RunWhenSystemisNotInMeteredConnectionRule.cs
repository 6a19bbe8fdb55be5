using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities;
using System;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    /// <summary>
    /// Passes when the system is not on a metered connection.
    /// </summary>
    public class RunWhenSystemisNotInMeteredConnectionRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenSystemisNotInMeteredConnectionRule));
        /// <summary>
        /// Network connection checker object
        /// </summary>
        private readonly INetworkConnectionChecker _networkConnectionChecker;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="networkConnectionChecker"></param>
        public RunWhenSystemisNotInMeteredConnectionRule(INetworkConnectionChecker networkConnectionChecker)
        {
            _networkConnectionChecker = networkConnectionChecker;
        }

        /// <summary>
        /// Execute method to execute rule parameters
        /// </summary>
        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug("Executing RunWhenSystemisNotInMeteredConnectionRule.");
            try
            {
                return !_networkConnectionChecker.IsMeteredConnection();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RunWhenSystemisNotInMeteredConnectionRule : " + ex.Message);
            }
            return false;
        }
    }
}
