/*
 * Contract for reading the resources of a config's kind as a plain list, with a log level for
 * failures that defaults to Error.
 */
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Resources;

namespace Agent.Plugins.K8sTopologySync.Services
{
    public interface IResourceService
    {
        Task<List<T>> GetResources<T>(IResourceServiceConfig config, CancellationToken cancellationToken,
            LogLevel logLevelIfFailure = LogLevel.Error)
            where T : Resource, new();
    }
}
