// Stand-in for the agent's plug-in resolver (Torritix.DordeTor.Client.ServiceRegistry): asks the agent for a loaded plug-in.
using System;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.DordeTor.Client.ServiceRegistry
{
    /// <summary>
    /// Finds the plug-ins another plug-in calls.
    /// </summary>
    public interface IPluginResolver
    {
        object GetInternalPlugin(IAgent agent, Type pluginType);
    }

    /// <summary>
    /// Resolves a plug-in through the agent.
    /// </summary>
    public class PluginResolver : IPluginResolver
    {
        public object GetInternalPlugin(IAgent agent, Type pluginType) => agent.GetPlugin(pluginType);
    }
}
