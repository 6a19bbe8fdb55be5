/*
 * Allows a scheduled action when AlertUtility.IsCriticalAlertsPresent finds nothing in the alert
 * details fetched from the central data store plugin. Unlike the sibling rules, its fallback is
 * permissive: a missing plugin or any exception leaves the rule returning true.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    public class RunWhenNoValidAlertsRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenNoValidAlertsRule));


        /// <summary>
        /// Field for agent like core, BE plugin, FE plugin
        /// </summary>
        private readonly IAgent _agent;
        /// <summary>
        /// Field for PluginResolver
        /// </summary>
        private readonly IPluginResolver _pluginResolver;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="agent"></param>
        /// <param name="pluginResolver"></param>
        public RunWhenNoValidAlertsRule(IAgent agent, IPluginResolver pluginResolver)
        {
            _agent = agent;
            this._pluginResolver = pluginResolver;
        }

        /// <summary>
        /// Execute method to execute rule parameters
        /// </summary>
        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug("Executing RunWhenNoValidAlertsRule.");
            try
            {
                ICentralDataStore internalPluginObject = _pluginResolver.GetInternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;
                // A null here, from an unresolved plugin or one that is not an ICentralDataStore,
                // skips the check and falls through to the true result below.
                if(internalPluginObject != null)
                {
                    // Inverts the alert test, so critical alerts that are present give false and
                    // block the action.
                    return !AlertUtility.IsCriticalAlertsPresent(internalPluginObject.GetAlertDetailsAsync().GetAsyncResult());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RunWhenNoValidAlertsRule : " + ex.Message);
            }
            // Reached when the plugin was null or an exception was logged; both cases let the
            // action run.
            return true;
        }
    }
}
