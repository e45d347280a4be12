using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;

namespace Agent.Plugins.K8sTopologySync.Models.Events
{
    /// <summary>
    /// A step log event of a task, sent to the host's log and to the stream.
    /// </summary>
    public class LogEvent
    {
        public Guid SyncUuid { get; }
        public TaskStepState? State { get; }
        public LogLevel Level { get; set; }
        public ScriptType Type { get; set; }
        public DateTime Time { get; set; }
        public Dictionary<string, object> AdditinalMessages { get; set; } = new();

        public LogEvent(ILogEventConfig config, TaskStepState? state = null)
        {
            SyncUuid = config.SyncUuid;
            State = state;
        }
    }
}
