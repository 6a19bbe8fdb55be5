/*
 * Builds and caches the plugin's single dependency injection provider. The first read of
 * ServiceProvider, under a lock, registers configuration, utilities, the primary and secondary
 * trigger rules, the trigger manager, the network checker and the agent into a static collection,
 * then builds the provider and stores it; later reads return the cached one. The two configuration
 * properties each load their JSON file on first access. Assign Agent before anything that depends
 * on IAgent is first resolved, because the registered factory reads it at that moment.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.EventTrigger;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.TimeTrigger;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.Scheduler
{
    /// <summary>
    /// SchedulerServiceContainer class for resolving all depenedent classes
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class SchedulerServiceContainer
    {
        #region Variables

        /// <summary>
        /// Service container
        /// </summary>
        private static IServiceProvider _serviceProvider;
        /// <summary>
        /// Guards the one-time registration and build inside ServiceProvider, so concurrent first
        /// callers do not register services twice or build two providers.
        /// </summary>
        private static readonly object _syncObject = new object();
        /// <summary>
        /// Filled only on the first ServiceProvider read; anything added after the provider is
        /// built does not reach it.
        /// </summary>
        private static ServiceCollection _serviceRegistryCollections = new ServiceCollection();

        /// <summary>
        /// IConfiguration for Endpoints.json file
        /// </summary>
        private static IConfigurationRoot _endPointsConfiguration;

        /// <summary>
        /// IConfiguration for applicationSetting.json file
        /// </summary>
        private static IConfigurationRoot _applicationSettingsConfiguration;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the agent.
        /// </summary>
        /// <returns></returns>
        public static IAgent Agent { get; set; }
        /// <summary>
        /// Gets the ApplicationSettingsConfiguration
        /// </summary>
        internal static IConfigurationRoot ApplicationSettingsConfiguration
        {
            get
            {
                if (_applicationSettingsConfiguration == null)
                {
                    // AddJsonFile given only a path treats the file as required, so Build throws
                    // if applicationSettings.json cannot be found; the result is kept for later
                    // reads.
                    _applicationSettingsConfiguration = new ConfigurationBuilder()
                        .AddJsonFile("applicationSettings.json")
                        .Build();
                }

                return _applicationSettingsConfiguration;
            }
        }

        /// <summary>
        /// Gets the EndPointsConfiguration
        /// </summary>
        internal static IConfigurationRoot EndPointsConfiguration
        {
            get
            {
                if (_endPointsConfiguration == null)
                {
                    // Loaded once, like the application settings; endPoints.json is likewise
                    // required when this property is first read.
                    _endPointsConfiguration = new ConfigurationBuilder()
                        .AddJsonFile("endPoints.json")
                        .Build();
                }

                return _endPointsConfiguration;
            }
        }

        /// <summary>
        /// Gets the Service Provider
        /// </summary>
        public static IServiceProvider ServiceProvider
        {
            get
            {
                lock (_syncObject)
                {
                    // Every call after the first returns here, so the registrations below run
                    // once.
                    if (_serviceProvider != null)
                    {
                        return _serviceProvider;
                    }

                    // The generic type is inferred as IConfigurationRoot, so consumers must
                    // request IConfigurationRoot to receive this instance; reading the property
                    // here also forces the settings file to load now.
                    _serviceRegistryCollections.AddSingleton(ApplicationSettingsConfiguration);

                    _serviceRegistryCollections.AddSingleton<IDllImports, DllImports>();

                    _serviceRegistryCollections.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();
                    _serviceRegistryCollections.AddSingleton<IPluginResolver, PluginResolver>();
                    _serviceRegistryCollections.AddSingleton<ISchedulerDataAccess, SchedulerDataAccess>();
                    _serviceRegistryCollections.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();
                    _serviceRegistryCollections.AddSingleton<IApplicationUtility, ApplicationUtility>();
                    _serviceRegistryCollections.AddSingleton<ICertificateUtility, CertificateUtility>();
                    _serviceRegistryCollections.AddSingleton<IRegistryUtility, RegistryUtility>();

                    // Several implementations share each trigger interface. Resolving an
                    // IEnumerable of the interface yields all of them in registration order, while
                    // resolving the interface alone yields the last one registered.
                    _serviceRegistryCollections.AddSingleton<IPrimaryPeriodicTrigger, RunEveryTimeAfterTimeIntervalRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryPeriodicTrigger, RunOneTimeAfterTimeIntervalRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryPeriodicTrigger, RunEveryTimeAtParticularTimeOftheDayRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryPeriodicTrigger, RunEveryTimeAfterRandomTimeIntervalRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryPeriodicTrigger, NoneRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryPeriodicTrigger, RunEveryTimeAfterWeekIntervalRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryPeriodicTrigger, RunEveryTimeAfterMonthIntervalRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryPeriodicTrigger, RunEveryTimeAfterRandomWeekIntervalRule>();

                    _serviceRegistryCollections.AddSingleton<IPrimaryEventTrigger, RunOnEventTriggeredRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryEventTrigger, RunOnNetworkConnectedRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryEventTrigger, RunOnNetworkStatusChangeRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryEventTrigger, OnSessionChangeRule>();
                    _serviceRegistryCollections.AddSingleton<IPrimaryEventTrigger, OnSystemUnlockRule>();

                    // Rules such as RunWhenNoValidAlertsRule take IAgent and IPluginResolver in
                    // their constructors, and the container supplies both from the registrations
                    // in this method.
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenNoValidAlertsRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenSystemIsIdleRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenSystemisNotInMeteredConnectionRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenUserIsActiveRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenUIIsNotOpenRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenDordeTorNotBusyRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenLoggedInUserIsAdminRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenEnoughDiskSpaceRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenBatteryIsChargedRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenNotEnoughDiskSpaceRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunWhenSystemAcceptsNotificationRule>();
                    _serviceRegistryCollections.AddSingleton<ISecondaryTrigger, RunOnNetworkStatusConnectedRule>();

                    _serviceRegistryCollections.AddSingleton<ISecondaryTriggerManager, SecondaryTriggerManager>();

                    // Registration order does not matter for constructor injection:
                    // RunOnNetworkStatusConnectedRule receives this checker when it is first
                    // resolved, after the provider is built.
                    _serviceRegistryCollections.AddSingleton<INetworkConnectionChecker, NetworkConnectionChecker>();

                    // The factory reads the static Agent property when IAgent is first resolved
                    // and, as a singleton, keeps that value; a later change to Agent does not
                    // reach services already created.
                    _serviceRegistryCollections.AddSingleton<IAgent>(x => Agent);

                    // Singletons registered by type are constructed on first resolution, not here.
                    _serviceProvider = _serviceRegistryCollections.BuildServiceProvider();

                    return _serviceProvider;
                }
            }
        }
        #endregion
    }
}
