// Stand-in for the Windows event log reader (System.Diagnostics.Eventing.Reader), which throws off Windows:
// records written with EventLogWatcher.WriteRecord reach the enabled watchers whose log name and event id match;
// enabling a watcher on a log that does not exist throws, as the real reader does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Diagnostics.Eventing.Reader
{
    /// <summary>
    /// Kinds of event log path.
    /// </summary>
    public enum PathType
    {
        LogName
    }

    /// <summary>
    /// A query on one log: only <c>*[System/EventID=N]</c> is understood.
    /// </summary>
    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            var match = Regex.Match(query ?? string.Empty, @"EventID=(\d+)");
            EventId = match.Success ? int.Parse(match.Groups[1].Value) : null;
        }

        internal string Path { get; }

        internal int? EventId { get; }
    }

    /// <summary>
    /// One property of a record.
    /// </summary>
    public class EventProperty
    {
        internal EventProperty(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// A record of the event log.
    /// </summary>
    public class EventRecord
    {
        internal EventRecord(int id, string message)
        {
            Id = id;
            Properties = [new EventProperty(message)];
        }

        public int Id { get; }

        public IList<EventProperty> Properties { get; }
    }

    /// <summary>
    /// Arguments of a written record.
    /// </summary>
    public class EventRecordWrittenEventArgs : EventArgs
    {
        internal EventRecordWrittenEventArgs(EventRecord eventRecord)
        {
            EventRecord = eventRecord;
        }

        public EventRecord EventRecord { get; }
    }

    /// <summary>
    /// Watches one log for records that match its query.
    /// </summary>
    public class EventLogWatcher : IDisposable
    {
        private static readonly List<EventLogWatcher> EnabledWatchers = new List<EventLogWatcher>();

        /// <summary>
        /// The logs that exist: the standard ones and every log a record was written to.
        /// </summary>
        private static readonly HashSet<string> Logs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Application", "System", "Security", "Setup" };
        private readonly EventLogQuery _query;

        public EventLogWatcher(EventLogQuery eventQuery)
        {
            _query = eventQuery;
        }

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        /// <summary>
        /// Whether written records are delivered to this watcher.
        /// </summary>
        public bool Enabled
        {
            get
            {
                lock (EnabledWatchers)
                {
                    return EnabledWatchers.Contains(this);
                }
            }
            set
            {
                lock (EnabledWatchers)
                {
                    if (value && !Logs.Contains(_query.Path))
                    {
                        throw new InvalidOperationException($"The event log {_query.Path} does not exist.");
                    }
                    EnabledWatchers.Remove(this);
                    if (value)
                    {
                        EnabledWatchers.Add(this);
                    }
                }
            }
        }

        public void Dispose()
        {
            Enabled = false;
        }

        /// <summary>
        /// Writes a record to a log, creating the log, with the message as its first property.
        /// </summary>
        public static void WriteRecord(string logName, int eventId, string message)
        {
            EventLogWatcher[] watchers;
            lock (EnabledWatchers)
            {
                Logs.Add(logName);
                watchers = EnabledWatchers.Where(x => string.Equals(x._query.Path, logName, StringComparison.OrdinalIgnoreCase) && x._query.EventId == eventId).ToArray();
            }
            var args = new EventRecordWrittenEventArgs(new EventRecord(eventId, message));
            foreach (var watcher in watchers)
            {
                watcher.EventRecordWritten?.Invoke(watcher, args);
            }
        }
    }
}
