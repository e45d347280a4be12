/*
 * Adds to the logging settings the kind to read and the Kubernetes API access.
 */
namespace Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces
{
    public interface IResourceServiceConfig : IEventLoggerSeviceConfig
    {
        ResourceKind ResourceKind { get; }
        K8sConfig K8s { get; }
    }
}
