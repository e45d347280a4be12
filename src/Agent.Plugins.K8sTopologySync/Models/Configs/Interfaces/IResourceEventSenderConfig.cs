/*
 * Adds to the logging settings the kind and the number of resources per event.
 */
namespace Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces
{
    public interface IResourceEventSenderConfig : IEventLoggerSeviceConfig
    {
        ResourceKind ResourceKind { get; }
        int SendEventsBatchSize { get; }
    }
}
