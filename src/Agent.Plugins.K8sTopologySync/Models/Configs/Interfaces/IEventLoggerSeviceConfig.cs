/*
 * What event logging reads: sync id, log level, stream key and userspace.
 */
namespace Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces
{
    public interface IEventLoggerSeviceConfig : ILogEventConfig
    {
        LogLevel SyncLogLevel { get; }
        string StreamKey { get; }
        long UserspaceId { get; }
    }
}
