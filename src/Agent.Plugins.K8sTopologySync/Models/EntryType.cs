/*
 * The keys of the cache service's result and the tag of each ResourcesEvent batch.
 */
namespace Agent.Plugins.K8sTopologySync.Models
{
    public enum EntryType
    {
        Missing,
        Existing
    }
}
