/*
 * Fetches a typed list of resources through the HTTP service and logs a begin event, then either a
 * completion event with the item count or an exception event followed by a fail event. Any
 * exception, including cancellation, is caught and turned into a StepFailedException, so callers
 * see a single exception type for this step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Agent.Plugins.K8sTopologySync.HttpServices;
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Resources;

namespace Agent.Plugins.K8sTopologySync.Services.Implementation;
public class ResourceService : IResourceService
{
    readonly IEventLoggerSevice _logger;
    readonly IK8sHttpService _httpService;

    public ResourceService(IEventLoggerSevice logger,
        IK8sHttpService httpService)
    {
        _logger = logger;
        _httpService = httpService;
    }

    /// <summary>
    /// logLevelIfFailure sets only the level of the fail event. The exception event is built
    /// without it.
    /// </summary>
    public async Task<List<T>> GetResources<T>(IResourceServiceConfig config, CancellationToken cancellationToken,
        LogLevel logLevelIfFailure = LogLevel.Error)
        where T : Resource, new()
    {
        var stepBeginAt = DateTime.Now;

        await _logger.SendLog(config, CommonLogEventGenerator.GetResourcesBeginEvent(config));

        try
        {
            var resourceIdModel = await _httpService.GetResources<T>(config, cancellationToken);
            await _logger.SendLog(config,
                CommonLogEventGenerator.GetResourcesCompleteEvent(config, stepBeginAt, resourceIdModel.Resources.Count));
            return resourceIdModel.Resources;
        }
        catch (Exception ex)
        {
            await _logger.SendLog(config, CommonLogEventGenerator.GetResourcesExceptionEvent(config, stepBeginAt, ex.Message));
        }

        await _logger.SendLog(config, CommonLogEventGenerator.GetResourcesFailEvent(config, stepBeginAt, logLevelIfFailure));
        // This line is reached only after the catch block, because success returns inside the try.
        // The original exception is not passed on, only its message is logged.
        throw new StepFailedException(PluginTaskStrategy.GetResources);
    }
}
