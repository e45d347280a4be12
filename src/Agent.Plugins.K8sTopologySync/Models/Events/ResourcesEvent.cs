using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Resources;
using Newtonsoft.Json.Linq;

namespace Agent.Plugins.K8sTopologySync.Models.Events
{
    /// <summary>
    /// One batch of resources of one entry type, sent to the stream.
    /// </summary>
    public class ResourcesEvent
    {
        public Guid SyncUuid { get; }
        public ResourceKind ResourceKind { get; }
        public EntryType EntryType { get; }
        public int FirstItemIndex { get; set; }
        public int LastItemIndex { get; set; }
        public int RemainingItemsCount { get; set; }

        /// <summary>
        /// Each resource as the JSON object the API gave.
        /// </summary>
        public List<JRaw> Resources { get; }

        public ResourcesEvent(IResourceEventSenderConfig config, EntryType entryType, List<Resource> resources)
        {
            SyncUuid = config.SyncUuid;
            ResourceKind = config.ResourceKind;
            EntryType = entryType;
            Resources = resources.Select(x => new JRaw(x.Json)).ToList();
        }
    }
}
