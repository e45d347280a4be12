/*
 * Contract for sending one LogEvent, with the config supplying the stream key, userspace and log
 * level.
 */
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Events;

namespace Agent.Plugins.K8sTopologySync.Services
{
    public interface IEventLoggerSevice
    {
        Task SendLog(IEventLoggerSeviceConfig config, LogEvent logEvent);
    }
}
