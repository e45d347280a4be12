/*
 * The one config of a sync task, serving the reader, cache and sender interfaces at once; it
 * exposes the sendEvents group flat, as ConfigBase does the sync group.
 */
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.ValidationAttributes;

namespace Agent.Plugins.K8sTopologySync.Models.Configs
{
    public class TopologySyncConfig : ConfigBase, IResourceServiceConfig, IResourceCacheConfig, IResourceEventSenderConfig
    {
        public ResourceKind ResourceKind { get; set; }

        [ValidateObject]
        public K8sConfig K8s { get; set; } = new();

        [ValidateObject]
        public SendEventsConfig SendEvents { get; set; } = new();

        public ResourceEventType SendEventsType => SendEvents.Type;
        public int SendEventsBatchSize => SendEvents.BatchSize;
    }
}
