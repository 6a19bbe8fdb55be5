using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    /// <summary>
    /// Implements methods to run SA if network is available
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RunOnNetworkStatusConnectedRule : ISecondaryTrigger
    {
        #region Variables

        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunOnNetworkStatusConnectedRule));

        /// <summary>
        /// Network connection checker object
        /// </summary>
        private readonly INetworkConnectionChecker _networkConnectionChecker;

        #endregion

        #region Methods


        /// <summary>
        /// Initializes a new instance of <see cref="RunOnNetworkStatusConnectedRule"/>
        /// </summary>
        /// <param name="networkConnectionChecker">Network connection checker object</param>
        public RunOnNetworkStatusConnectedRule(INetworkConnectionChecker networkConnectionChecker)
        {
            _networkConnectionChecker = networkConnectionChecker;
        }

        /// <summary>
        /// Execute the method to check if the network state is available.
        /// </summary>
        /// <param name="trigger">Instance of <see cref="SecondaryTrigger"/>.</param>
        /// <returns><c>True</c> if the network is available; otherwise <c>false</c>.</returns>
        public bool Execute(SecondaryTrigger trigger)
        {
            // Any failure in the checker is logged at Info level and treated as no network, so the
            // rule never throws.
            try
            {
                Logger.Debug($"Executing RunOnNetworkStatusConnected secondary Rule.");
                // Only UP counts as connected; every other status falls through to false.
                if (_networkConnectionChecker.IsNetworkAvailable() == NetworkStatus.UP)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Info($"Error occured while running RunOnNetworkStatusConnected secondary Rule : {ex}");
            }
            // Reached both when the status is not UP and after an exception.
            return false;
        }
        #endregion
    }
}
