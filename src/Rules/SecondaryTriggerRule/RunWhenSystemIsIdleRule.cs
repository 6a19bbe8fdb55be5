using Microsoft.Extensions.Configuration;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    /// <summary>
    /// Passes when the user has been idle for SystemIdleTimeInMinutes or longer.
    /// </summary>
    public class RunWhenSystemIsIdleRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenSystemIsIdleRule));
        /// <summary>
        /// User presence queries
        /// </summary>
        private readonly IDllImports _dllImports;
        /// <summary>
        /// Application settings, holding SystemIdleTimeInMinutes
        /// </summary>
        private readonly IConfigurationRoot _applicationSettingsConfiguration;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dllImports"></param>
        /// <param name="applicationSettingsConfiguration"></param>
        public RunWhenSystemIsIdleRule(IDllImports dllImports, IConfigurationRoot applicationSettingsConfiguration)
        {
            _dllImports = dllImports;
            _applicationSettingsConfiguration = applicationSettingsConfiguration;
        }

        /// <summary>
        /// Execute method to execute rule parameters
        /// </summary>
        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug("Executing RunWhenSystemIsIdleRule.");
            try
            {
                return _dllImports.GetIdleTime().TotalMinutes >= Convert.ToDouble(_applicationSettingsConfiguration["SystemIdleTimeInMinutes"]);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RunWhenSystemIsIdleRule : " + ex.Message);
            }
            return false;
        }
    }
}
