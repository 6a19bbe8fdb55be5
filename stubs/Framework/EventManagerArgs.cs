// Stand-in for the agent framework's event arguments (Torritix.Client.Framework.Common), which this machine does not have.
using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Arguments of an event raised through the agent.
    /// </summary>
    public class EventManagerArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments with an optional tag.
        /// </summary>
        /// <param name="tag">Object that travels with the event</param>
        public EventManagerArgs(object tag = null)
        {
            Tag = tag;
        }

        /// <summary>
        /// Object that travels with the event
        /// </summary>
        public object Tag { get; }
    }
}
