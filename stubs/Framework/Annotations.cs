// Stand-in for the agent framework's plug-in annotations (Torritix.Client.Framework.Common.Annotations), which this machine does not have.
using System;

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Marks a class as a plug-in the agent loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Version { get; set; }
    }

    /// <summary>
    /// Describes a plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DescriptorAttribute : Attribute
    {
        public string Description { get; set; }
    }

    /// <summary>
    /// Names the publisher of a plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PublisherAttribute : Attribute
    {
        public string Name { get; set; }
        public string Website { get; set; }
        public string Support { get; set; }
    }

    /// <summary>
    /// Names the interface through which other plug-ins call this one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PublishedInterfaceAttribute : Attribute
    {
        public PublishedInterfaceAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public Type InterfaceType { get; }
    }

    /// <summary>
    /// Names a plug-in this one needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }
    }
}
