using System.ComponentModel.DataAnnotations;

namespace Agent.Plugins.K8sTopologySync.Models.Configs
{
    /// <summary>
    /// The "sendEvents" group: which resources go out and how many in one event.
    /// </summary>
    public class SendEventsConfig
    {
        public ResourceEventType Type { get; set; } = ResourceEventType.Partial;

        [Range(1, int.MaxValue)]
        public int BatchSize { get; set; } = 100;
    }
}
