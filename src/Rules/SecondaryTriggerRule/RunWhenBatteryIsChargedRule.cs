/*
 * Gates a scheduled action on power state. It asks the central data store plugin for device
 * details, and only if CommonUtility.CheckIsDeviceIsLaptop accepts them does it consult
 * CommonUtility.BatteryPowerCheck, so any other device passes. Any exception is logged and the
 * rule answers false.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    [SupportedOSPlatform("windows")]
    public class RunWhenBatteryIsChargedRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenBatteryIsChargedRule));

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
        public RunWhenBatteryIsChargedRule(IAgent agent, IPluginResolver pluginResolver)
        {
            _agent = agent;
            _pluginResolver = pluginResolver;
        }

        /// <summary>
        /// Execute method to execute rule parameters
        /// </summary>
        public bool Execute(SecondaryTrigger trigger)
        {
            try
            {
                // Starts as true so that a device not classed as a laptop passes without a battery
                // check.
                bool result = true;

                // The as cast yields null when the resolved plugin is not an ICentralDataStore;
                // the next call then throws, and the catch makes the rule return false.
                ICentralDataStore internalPluginObject = _pluginResolver.GetInternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;

                // Blocks on the async call because Execute is synchronous; ConfigureAwait(false)
                // lets the awaited work finish without returning to the caller's context.
                var deviceDetails = internalPluginObject.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                if (CommonUtility.CheckIsDeviceIsLaptop(deviceDetails))
                {
                    result = CommonUtility.BatteryPowerCheck();
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while fetching data from Win32_Battery wmi class " + ex.Message);
            }
            return false;
        }
    }
}
