/*
 * Adds to the logging settings the kind that, with the stream key, names the cache file.
 */
namespace Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces
{
    public interface IResourceCacheConfig : IEventLoggerSeviceConfig
    {
        ResourceKind ResourceKind { get; }
    }
}
