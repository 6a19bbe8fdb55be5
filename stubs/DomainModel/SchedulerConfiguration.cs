// Stand-in for the agent's domain model (Torritix.DordeTor.Client.DomainModel): the types the Scheduler plug-in uses.
using System;
using System.Collections.Generic;

namespace Torritix.DordeTor.Client.DomainModel
{
    /// <summary>
    /// A schedule request from another plug-in.
    /// </summary>
    public class SchedulerConfiguration
    {
        public PrimaryTriggerCondition PrimaryTriggerCondition { get; set; }
        public List<SecondaryTriggerCondition> SecondaryTriggerConditions { get; set; }
        public int DiskSpace { get; set; }
        public int TimeIntervalInMinutes { get; set; }
        public DateTime TimeOfTheDay { get; set; }
        public string EventSource { get; set; }
        public int EventId { get; set; }
        public int LowerRandomNumberInDay { get; set; }
        public int UpperRandomNumberInDay { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public int DayOfMonth { get; set; }
    }

    /// <summary>
    /// The condition that starts a schedule.
    /// </summary>
    public enum PrimaryTriggerCondition
    {
        Default,
        None,
        RunEveryTimeAfterTimeInterval,
        RunOneTimeAfterTimeInterval,
        RunEveryTimeAtParticularTimeOftheDay,
        RunEveryTimeAfterRandomTimeInterval,
        RunEveryTimeAfterWeekInterval,
        RunEveryTimeAfterMonthInterval,
        RunEveryTimeAfterRandomWeekInterval,
        RunOnEventTriggered,
        RunOnNetworkConnected,
        RunOnNetworkStatusChange,
        OnSessionChange,
        OnSystemUnlock
    }

    /// <summary>
    /// The conditions that must all pass before a schedule is raised.
    /// </summary>
    public enum SecondaryTriggerCondition
    {
        RunWhenNoValidAlerts,
        RunWhenSystemIsIdle,
        RunWhenSystemisNotInMeteredConnection,
        RunWhenUserIsActive,
        RunWhenUIIsNotOpen,
        RunWhenDordeTorNotBusy,
        RunWhenLoggedInUserIsAdmin,
        RunWhenEnoughDiskSpace,
        RunWhenBatteryIsCharged,
        RunWhenNotEnoughDiskSpace,
        RunWhenSystemAcceptsNotification,
        RunOnNetworkStatusConnected
    }

    /// <summary>
    /// A command sent to a plug-in.
    /// </summary>
    public class BaseCommand
    {
    }

    /// <summary>
    /// A response sent to a plug-in.
    /// </summary>
    public class MessageResponse
    {
    }

    /// <summary>
    /// Details of this device.
    /// </summary>
    public class DeviceDetails
    {
        /// <summary>
        /// SMBIOS chassis type (0 when unknown)
        /// </summary>
        public int ChassisType { get; set; }
    }

    /// <summary>
    /// An alert held by the data store.
    /// </summary>
    public class AlertDetails
    {
        public string Name { get; set; }
        public string Severity { get; set; }
    }
}
