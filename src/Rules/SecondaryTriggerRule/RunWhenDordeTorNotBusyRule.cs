/*
 * Lets a scheduled action run only while the service is not busy. It resolves the central data
 * store plugin through the agent and negates its IsServiceBusyAsync answer. A failed lookup or
 * call is logged and counts as busy, so the rule returns false.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    public class RunWhenDordeTorNotBusyRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenDordeTorNotBusyRule));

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
        public RunWhenDordeTorNotBusyRule(IAgent agent, IPluginResolver pluginResolver)
        {
            _agent = agent;
            this._pluginResolver = pluginResolver;
        }

        /// <summary>
        /// Execute method to execute rule parameters
        /// </summary>
        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug("Executing RunWhenDordeTorNotBusyRule.");
            try
            {
                ICentralDataStore internalPluginObject = _pluginResolver.GetInternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;
                // Blocks synchronously on the busy check and inverts it, so busy true gives false.
                // If the as cast above produced null, this line throws and control moves to the
                // catch.
                return !internalPluginObject.IsServiceBusyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RunWhenDordeTorNotBusyRule : " + ex.Message);
            }
            // Reached only after an exception, so errors block the action instead of letting it
            // run.
            return false;
        }
    }
}
