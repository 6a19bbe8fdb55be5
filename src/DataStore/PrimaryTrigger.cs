using System.Collections.Generic;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.DataStore
{
    /// <summary>
    /// Primary trigger table
    /// </summary>
    [System.Serializable]
    public class PrimaryTrigger
    {
        /// <summary>
        /// Getter and setter for Id
        /// </summary>
        public virtual int Id { get; set; }

        /// <summary>
        /// Getter and setter for PrimaryTriggercondition
        /// </summary>
        public virtual string PrimaryTriggercondition { get; set; }

        /// <summary>
        /// Getter and setter for EventName
        /// </summary>
        public virtual string EventName { get; set; }

        /// <summary>
        /// Getter and setter for TimeIntervalInMinutes
        /// </summary>
        public virtual int TimeIntervalInMinutes { get; set; }

        /// <summary>
        /// Getter and setter for TimeOfTheDay
        /// </summary>
        public virtual long TimeOfTheDay { get; set; }

        /// <summary>
        /// Getter and setter for EventSource
        /// </summary>
        public virtual string EventSource { get; set; }

        /// <summary>
        /// Getter and setter for EventId
        /// </summary>
        public virtual int EventId { get; set; }

        /// <summary>
        /// Getter and setter for ExpiryHours
        /// </summary>
        public virtual decimal ExpiryHours { get; set; }

        /// <summary>
        /// Getter and setter for LastTriggerTime
        /// </summary>
        public virtual long LastTriggerTime { get; set; }

        /// <summary>
        /// Getter and setter for NextTriggerTime
        /// </summary>
        public virtual long NextTriggerTime { get; set; }

        /// <summary>
        /// Getter and setter for ModifiedTime
        /// </summary>
        public virtual long ModifiedTime { get; set; }

        /// <summary>
        /// Getter and setter for LowerRandomNumberInDay
        /// </summary>
        public virtual int LowerRandomNumberInDay { get; set; }

        /// <summary>
        /// Getter and setter for UpperRandomNumberInDay
        /// </summary>
        public virtual int UpperRandomNumberInDay { get; set; }

        /// <summary>
        /// Getter and setter for DayOfWeek
        /// </summary>
        public virtual string DayOfWeek { get; set; }

        /// <summary>
        /// Getter and setter for DayOfMonth
        /// </summary>
        public virtual int DayOfMonth { get; set; }

        /// <summary>
        /// Getter and setter SecondaryTrigger
        /// </summary>
        public virtual IList<SecondaryTrigger> SecondaryTrigger { get; set; }
    }

    /// <summary>
    /// Secondary Trigger definition
    /// </summary>
    public class SecondaryTrigger
    {
        /// <summary>
        /// Getter and setter for Id
        /// </summary>
        public virtual int Id { get; set; }

        /// <summary>
        /// Getter and setter for SecondaryTriggercondition
        /// </summary>
        public virtual string SecondaryTriggercondition { get; set; }

        /// <summary>
        /// Getter and setter for PrimaryTrigger
        /// </summary>
        public virtual PrimaryTrigger PrimaryTrigger { get; set; }

        /// <summary>
        /// Getter and setter for DiskSpace
        /// </summary>
        public virtual int DiskSpace { get; set; }
    }
}
