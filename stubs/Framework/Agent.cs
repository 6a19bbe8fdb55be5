// Stand-in for the agent host program: keeps event handlers and loaded plug-ins in memory, as the real agent would.
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// In-process agent for the start program and the tests.
    /// </summary>
    public class Agent : IAgent
    {
        #region Private fields
        private readonly Dictionary<string, List<EventHandler<EventManagerArgs>>> _handlers = new Dictionary<string, List<EventHandler<EventManagerArgs>>>();
        #endregion

        #region Properties
        /// <summary>
        /// The loaded plug-ins
        /// </summary>
        public List<object> Plugins { get; } = new List<object>();
        #endregion

        #region IAgent Implementation
        /// <summary>
        /// Prints the event and calls every handler registered under its name.
        /// </summary>
        public void RaiseEvent(string eventName, object sender, EventManagerArgs args, bool loadPlugin)
        {
            Console.WriteLine($"Event raised: {eventName}");
            EventHandler<EventManagerArgs>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.TryGetValue(eventName, out var list) ? list.ToArray() : [];
            }
            foreach (var handler in handlers)
            {
                handler(sender, args);
            }
        }

        /// <summary>
        /// Registers a handler under an event name; a handler already there is not added twice.
        /// </summary>
        public void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                {
                    _handlers[eventName] = list = new List<EventHandler<EventManagerArgs>>();
                }
                if (!list.Contains(handler))
                {
                    list.Add(handler);
                }
            }
        }

        /// <summary>
        /// Removes a handler from an event name.
        /// </summary>
        public void UnregisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers)
            {
                if (_handlers.TryGetValue(eventName, out var list))
                {
                    list.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Returns the first loaded plug-in that implements the type, or null.
        /// </summary>
        public object GetPlugin(Type type) => Plugins.FirstOrDefault(type.IsInstanceOfType);
        #endregion
    }
}
