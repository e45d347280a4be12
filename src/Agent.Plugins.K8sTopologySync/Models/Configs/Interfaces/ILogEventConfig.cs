/*
 * Holds the sync id that a LogEvent copies from its config.
 */
namespace Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces
{
    public interface ILogEventConfig
    {
        Guid SyncUuid { get; }
    }
}
