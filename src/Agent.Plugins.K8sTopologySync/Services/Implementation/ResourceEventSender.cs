/*
 * Sends collected resources to the stream data collector in batches, going through the entry types
 * one after another and wrapping the whole step in begin and complete log events.
 * SendResourceEvents logs the start and checks that at least one list holds items. It then hands
 * each entry's list to SendResourceEventsByEntry, which slices it by config.SendEventsBatchSize
 * and pushes each slice as a one-event list under the configured stream key and userspace.
 */
using Agent.Plugins.K8sTopologySync.HttpServices;
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Agent.Plugins.K8sTopologySync.Services.Implementation;
public class ResourceEventSender : IResourceEventSender
{
    readonly IEventLoggerSevice _logger;
    readonly IStreamDataCollectorApiHttpService _streamDataCollectorApiHttpService;

    public ResourceEventSender(IEventLoggerSevice logger,
        IStreamDataCollectorApiHttpService streamDataCollectorApiHttpService)
    {
        _logger = logger;
        _streamDataCollectorApiHttpService = streamDataCollectorApiHttpService;
    }

    public async Task SendResourceEvents(IResourceEventSenderConfig config,
        Dictionary<EntryType, List<Models.Resources.Resource>> resources)
    {
        // This time is taken before the begin log so that the elapsed time in the completion event
        // covers the whole send step.
        var stepBeginAt = System.DateTime.Now;

        
        await _logger.SendLog(config, CommonLogEventGenerator.GetSendEventsBeginEvent(config));

        // If every list is empty, nothing is pushed, but the begin and complete events are still
        // logged.
        if (resources.Any(x => x.Value.Any()))
        {
            // отправляем список ресурсов
            foreach (var (key, value) in resources)
            {
                await SendResourceEventsByEntry(config, value, key);
            } 
        }

        await _logger.SendLog(config, CommonLogEventGenerator.GetSendEventsCompleteEvent(config, stepBeginAt));
    }


    /// <summary>
    /// Batches are pushed one after another, each awaited before the next. An exception from
    /// PushEvents stops the remaining batches and skips the completion log in the caller.
    /// </summary>
    private async Task SendResourceEventsByEntry(IResourceEventSenderConfig config,
        List<Models.Resources.Resource> resources,
        EntryType entry)
    {
        var totalCount = resources.Count;
        var startRecordNum = 0;

        while (startRecordNum < totalCount)
        {
            var recordRemain = totalCount - startRecordNum;
            var sendRecordCount = System.Math.Min(recordRemain, config.SendEventsBatchSize);
            var resourcesBatch = resources.GetRange(startRecordNum, sendRecordCount);
            // With 250 resources and a batch size of 100, slices start at 0, 100 and 200. The
            // first slice has LastItemIndex 100 and RemainingItemsCount 150, and the last has
            // FirstItemIndex 200, LastItemIndex 250 (exclusive) and RemainingItemsCount 0.
            var resourcesEvent = new Models.Events.ResourcesEvent(config, entry, resourcesBatch)
            {
                FirstItemIndex = startRecordNum,
                LastItemIndex = startRecordNum + sendRecordCount,
                RemainingItemsCount = recordRemain - sendRecordCount
            };

            await _streamDataCollectorApiHttpService.PushEvents(config.StreamKey, new List<Models.Events.ResourcesEvent>()
                { resourcesEvent}, config.UserspaceId);

            startRecordNum += config.SendEventsBatchSize;
        }
    }
}
