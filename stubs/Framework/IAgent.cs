// Stand-in for the agent framework's agent interface (Torritix.Client.Framework.Interfaces), which this machine does not have.
using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The host that loads plug-ins and carries events between them.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Raises an event to every handler registered under its name.
        /// </summary>
        void RaiseEvent(string eventName, object sender, EventManagerArgs args, bool loadPlugin);

        /// <summary>
        /// Registers a handler under an event name.
        /// </summary>
        void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler);

        /// <summary>
        /// Removes a handler from an event name.
        /// </summary>
        void UnregisterForEvent(string eventName, EventHandler<EventManagerArgs> handler);

        /// <summary>
        /// Returns a loaded plug-in that implements the given type.
        /// </summary>
        object GetPlugin(Type type);
    }
}
