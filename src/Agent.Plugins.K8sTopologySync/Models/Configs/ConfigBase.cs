/*
 * Settings common to the sync configs: the stream and userspace to report to, the sync id, and the
 * sync group with retries and log level.
 */
using System.ComponentModel.DataAnnotations;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.ValidationAttributes;

namespace Agent.Plugins.K8sTopologySync.Models.Configs
{
    public class ConfigBase : IEventLoggerSeviceConfig
    {
        public Guid SyncUuid { get; set; }

        [Required]
        public string StreamKey { get; set; }

        [RequireNonDefault]
        public long UserspaceId { get; set; }

        [ValidateObject]
        public SyncConfig Sync { get; set; } = new();

        /// <summary>
        /// These are flat views that read the current Sync, so the interfaces need not know
        /// SyncConfig.
        /// </summary>
        public int SyncRetryMaxCount => Sync.RetryMaxCount;
        public int SyncRetryIntervalSec => Sync.RetryIntervalSec;
        public LogLevel SyncLogLevel => Sync.LogLevel;
    }
}
