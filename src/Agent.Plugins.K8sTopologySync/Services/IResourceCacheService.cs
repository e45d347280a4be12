/*
 * Contract for updating the per-kind cache with freshly obtained resources and getting back
 * resources grouped by EntryType, the shape IResourceEventSender takes.
 */
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Resources;

namespace Agent.Plugins.K8sTopologySync.Services
{
    public interface IResourceCacheService
    {
        Task<Dictionary<EntryType, List<Resource>>> UpdateAndReturnAll<TStored, TObtained>(IResourceCacheConfig config, List<Resource> resources)
            where TStored : Resource, new()
            where TObtained : Resource, new();

        /// <summary>
        /// The new() constraints let implementations create TStored and TObtained instances
        /// themselves.
        /// </summary>
        Task<Dictionary<EntryType, List<Resource>>> UpdateAndReturnDif<TStored, TObtained>(IResourceCacheConfig config, List<Resource> resources)
            where TStored : Resource, new()
            where TObtained : Resource, new();
    }
}
