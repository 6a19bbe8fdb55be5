using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    /// <summary>
    /// Passes when the DordeTor user interface is not running.
    /// </summary>
    public class RunWhenUIIsNotOpenRule : ISecondaryTrigger
    {
        /// <summary>
        /// Process name of the user interface
        /// </summary>
        private const string ApplicationName = "DordeTor";
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenUIIsNotOpenRule));
        /// <summary>
        /// Application utility object
        /// </summary>
        private readonly IApplicationUtility _applicationUtility;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="applicationUtility"></param>
        public RunWhenUIIsNotOpenRule(IApplicationUtility applicationUtility)
        {
            _applicationUtility = applicationUtility;
        }

        /// <summary>
        /// Execute method to execute rule parameters
        /// </summary>
        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug("Executing RunWhenUIIsNotOpenRule.");
            try
            {
                return !_applicationUtility.IsApplicationRunning(ApplicationName);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RunWhenUIIsNotOpenRule : " + ex.Message);
            }
            return false;
        }
    }
}
