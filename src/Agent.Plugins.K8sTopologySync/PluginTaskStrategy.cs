/*
 * Runs one topology sync task. It converts the incoming variables into a TopologySyncConfig, logs
 * the start and validates the parameters. It then reads resources from the Kubernetes API with
 * retries, updates the resource cache and sends the resulting events. Each failing step logs its
 * own event and throws StepFailedException. Run catches that exception and logs a task failure, so
 * a later step never runs on the output of a failed one. Other exceptions are not caught and leave
 * Run.
 */
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.DbEntities;
using Agent.Plugins.K8sTopologySync.Models.Events;
using Agent.Plugins.K8sTopologySync.Models.Resources;
using Agent.Plugins.K8sTopologySync.Services;
using Monq.Plugins.Abstractions;
using System.Linq;
using Agent.Plugins.K8sTopologySync.Configuration;

namespace Agent.Plugins.K8sTopologySync
{
    public class PluginTaskStrategy : IPluginTaskStrategy
    {
        // Step names of the log events
        internal const string ValidateParams = nameof(ValidateParams);
        /// <summary>
        /// nameof makes each constant equal to its own name, e.g. ManageRetry is "ManageRetry".
        /// These values go into StepFailedException.Step: ConfigService throws with ValidateParams,
        /// and GetResourcesInCycle throws with ManageRetry.
        /// </summary>
        internal const string GetResources = nameof(GetResources);
        internal const string PrepareEvents = nameof(PrepareEvents);
        internal const string SendEvents = nameof(SendEvents);
        internal const string ManageRetry = nameof(ManageRetry);
        internal const string GetResourceVersion = nameof(GetResourceVersion);

        private readonly IEventLoggerSevice _logger;
        private readonly IConfigService _configService;
        private readonly IResourceService _resourceService;
        private readonly IResourceCacheService _cache;
        private readonly IResourceEventSender _eventSender;

        // Empty result must be returned, otherwise variables will be lost in the process
        private readonly Dictionary<string, object> _emptyResult = new();

        public PluginTaskStrategy(
            IEventLoggerSevice logger,
            IConfigService configService,
            IResourceService resourceService,
            IResourceCacheService cache,
            IResourceEventSender eventSender)
        {
            _logger = logger;
            _configService = configService;
            _resourceService = resourceService;
            _cache = cache;
            _eventSender = eventSender;
        }

        public async Task<IDictionary<string, object>> Run(IDictionary<string, object> variables, IEnumerable<string> securedVariables, CancellationToken cancellationToken)
        {
            var scriptBeginAt = DateTime.Now;
            // SyncUuid is added before conversion, so the new id is part of what ConvertToConfig
            // reads and what the begin event lists. IDictionary.Add throws if the caller already
            // supplied this key.
            variables.Add("SyncUuid", Guid.NewGuid());

            // Conversion sits outside the try, so a conversion exception is not logged as a task
            // failure. ValidateParams later repeats the conversion on the raw values to report
            // such errors.
            var config = _configService.ConvertToConfig<TopologySyncConfig>(variables);

            try
            {
                await _logger.SendLog(config, GetCustomizedBeginEvent(config, variables));
                await _configService.ValidateParams(config, variables);

                // Resources go from the API into the cache, which turns them into the
                // per-entry-type collections the sender publishes.
                var resources = await GetResourcesInCycle(config, cancellationToken);
                var eventData = await UpdateCache(config, resources);
                await _eventSender.SendResourceEvents(config, eventData);

                await _logger.SendLog(config, CommonLogEventGenerator.GetTaskCompleteEvent(config, scriptBeginAt));
            }
            catch (StepFailedException)
            {
                // The failing step has already logged its own failure, so only the overall task
                // failure is logged here and the exception goes no further.
                await _logger.SendLog(config, CommonLogEventGenerator.GetTaskFailEvent(config, scriptBeginAt));
            }

            return _emptyResult;
        }
        
        /// <summary>
        /// Adds one message per expected parameter name. A variable matches when its lower-cased
        /// key is contained in the lower-cased name, and the first match wins; for example, "kind"
        /// would match the name "ResourceKind". With no match, FirstOrDefault yields a default
        /// pair, so null is added.
        /// </summary>
        private LogEvent GetCustomizedBeginEvent(ILogEventConfig config, IDictionary<string, object> configVariables)
        {
            var taskBeginEvent = CommonLogEventGenerator.GetTaskBeginEvent(
                config: config,
                configVariables: configVariables);

            foreach (var name in PluginConstants.TaskExpectedParameterNames)
            {
                var value = configVariables.FirstOrDefault(x => name.ToLower().Contains(x.Key.ToLower())).Value;
                taskBeginEvent.AdditinalMessages.Add(key: name, value: value);
            }

            return taskBeginEvent;
        }

        /// <summary>
        /// Collect resources from k8s API in a loop - sequential calls
        /// When limit is hit, another query with "continue" field value is made
        /// Goes on until "continue" value is empty
        /// </summary>
        public async Task<List<Resource>> GetResourcesInCycle(TopologySyncConfig config, CancellationToken cancellationToken)
        {
            var stepBeginAt = DateTime.Now;

            // Enter the outer loop of retries - wait for sync.retryIntervalSec, try
            var syncRetryNumber = 0;
            // Makes up to SyncRetryMaxCount attempts; if that count is zero or less, it logs the
            // failure and throws at once. With count 3 and interval 10, attempt 1 starts
            // immediately and attempts 2 and 3 each wait 10000 ms first.
            while (syncRetryNumber < config.SyncRetryMaxCount)
            {
                syncRetryNumber++;

                // Wait for sync.retryIntervalSec - applies only for subsequent tries
                // Try at least once - first try does not wait
                if (syncRetryNumber == 1)
                {
                    await _logger.SendLog(config,
                        CommonLogEventGenerator.GetFirstTryBeginEvent(
                            config: config,
                            syncRetryMaxCount: config.SyncRetryMaxCount));
                }
                else
                {
                    await _logger.SendLog(config, CommonLogEventGenerator.GetRetryBeginEvent(config, syncRetryNumber, config.SyncRetryMaxCount, config.SyncRetryIntervalSec));
                    // The delay gets CancellationToken.None, so the wait runs its full length
                    // whatever the state of cancellationToken.
                    await Task.Delay(config.SyncRetryIntervalSec * 1000, CancellationToken.None);
                }

                await _logger.SendLog(config, CommonLogEventGenerator.GetRetryCompleteEvent(config, stepBeginAt));

                // Enter the inner loop of retries - try sync on kubernetes api, go on if fails
                try
                {
                    // Earlier attempts pass Verbose and the last one passes Minimal. The logger
                    // drops any event whose level is above config.SyncLogLevel.
                    var logLevel = syncRetryNumber < config.SyncRetryMaxCount
                        ? LogLevel.Verbose
                        : LogLevel.Minimal;

                    // The first success returns at once and ends the loop. Only
                    // StepFailedException leads to another try; any other exception leaves
                    // immediately.
                    return await _resourceService.GetResources<Resource>(config, cancellationToken, logLevel);
                }
                catch (StepFailedException)
                {
                    // Move on to the next try, this one failed
                    // Do not log any errors here - _resourceService.GetResources logs right before it throws StepFailedException here
                }
            }

            // All outer retries have failed - throw
            await _logger.SendLog(config, CommonLogEventGenerator.GetTaskFailEvent(config, stepBeginAt));
            throw new StepFailedException(ManageRetry);
        }

        /// <summary>
        /// Update the cache and return a collection of resource to be send as event.
        /// </summary>
        public async Task<Dictionary<EntryType, List<Resource>>> UpdateCache(TopologySyncConfig config, List<Resource> resources)
        {
            // Partial calls UpdateAndReturnDif and Complete calls UpdateAndReturnAll. Each call
            // uses the stored type and the temp type for the kind, e.g. PodResource and
            // PodTempResource for Pods. An unmatched kind throws NotImplementedException and an
            // unmatched event type throws NotSupportedException; Run does not catch either.
            return config.SendEventsType switch
            {
                ResourceEventType.Partial => config.ResourceKind switch
                {
                    ResourceKind.Nodes => await _cache.UpdateAndReturnDif<NodeResource, NodeTempResource>(config, resources),
                    ResourceKind.DaemonSets => await _cache.UpdateAndReturnDif<DaemonSetResource, DaemonSetTempResource>(config, resources),
                    ResourceKind.Deployments => await _cache.UpdateAndReturnDif<DeploymentResource, DeploymentTempResource>(config, resources),
                    ResourceKind.ReplicaSets => await _cache.UpdateAndReturnDif<ReplicaSetResource, ReplicaSetTempResource>(config, resources),
                    ResourceKind.StatefulSets => await _cache.UpdateAndReturnDif<StatefulSetResource, StatefulSetTempResource>(config, resources),
                    ResourceKind.PersistentVolumes => await _cache.UpdateAndReturnDif<PersistentVolumeResource, PersistentVolumeTempResource>(config, resources),
                    ResourceKind.Pods => await _cache.UpdateAndReturnDif<PodResource, PodTempResource>(config, resources),
                    ResourceKind.Namespaces => await _cache.UpdateAndReturnDif<NamespaceResource, NamespaceTempResource>(config, resources),
                    _ => throw new NotImplementedException(),
                },
                ResourceEventType.Complete => config.ResourceKind switch
                {

                    ResourceKind.Nodes => await _cache.UpdateAndReturnAll<NodeResource, NodeTempResource>(config, resources),
                    ResourceKind.DaemonSets => await _cache.UpdateAndReturnAll<DaemonSetResource, DaemonSetTempResource>(config, resources),
                    ResourceKind.Deployments => await _cache.UpdateAndReturnAll<DeploymentResource, DeploymentTempResource>(config, resources),
                    ResourceKind.ReplicaSets => await _cache.UpdateAndReturnAll<ReplicaSetResource, ReplicaSetTempResource>(config, resources),
                    ResourceKind.StatefulSets => await _cache.UpdateAndReturnAll<StatefulSetResource, StatefulSetTempResource>(config, resources),
                    ResourceKind.PersistentVolumes => await _cache.UpdateAndReturnAll<PersistentVolumeResource, PersistentVolumeTempResource>(config, resources),
                    ResourceKind.Pods => await _cache.UpdateAndReturnAll<PodResource, PodTempResource>(config, resources),
                    ResourceKind.Namespaces => await _cache.UpdateAndReturnAll<NamespaceResource, NamespaceTempResource>(config, resources),
                    _ => throw new NotImplementedException(),
                },
                _ => throw new NotSupportedException(),
            };
        }
    }

    /// <summary>
    /// Means a step has already logged its failure; Step holds one of the step-name constants. No
    /// message is passed to the base Exception.
    /// </summary>
    public class StepFailedException : Exception
    {
        public string Step { get; }
        
        public StepFailedException(string step) 
        {
            Step = step;
        }
    }
}
