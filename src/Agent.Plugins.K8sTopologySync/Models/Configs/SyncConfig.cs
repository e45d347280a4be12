using System.ComponentModel.DataAnnotations;

namespace Agent.Plugins.K8sTopologySync.Models.Configs
{
    /// <summary>
    /// The "sync" group: retries and the log level of the task.
    /// </summary>
    public class SyncConfig
    {
        [Range(1, int.MaxValue)]
        public int RetryMaxCount { get; set; } = 3;

        public int RetryIntervalSec { get; set; } = 10;

        public LogLevel LogLevel { get; set; } = LogLevel.Info;
    }
}
