/*
 * Contract for reading the resources of the kind an IResourceServiceConfig names from the
 * Kubernetes API into a ResourceIdModel of T.
 */
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Resources;

namespace Agent.Plugins.K8sTopologySync.HttpServices
{
    public interface IK8sHttpService
    {
        Task<ResourceIdModel<T>> GetResources<T>(IResourceServiceConfig config, CancellationToken cancellationToken)
            where T : Resource, new();
    }
}
