/*
 * Sends task log events to two places: the local ILogger as JSON, and the stream data collector
 * API under the config's StreamKey and UserspaceId. Events whose level is above the configured
 * SyncLogLevel are dropped before reaching either place.
 */
using Agent.Plugins.K8sTopologySync.HttpServices;
using Agent.Plugins.K8sTopologySync.Extensions;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Events;
using Microsoft.Extensions.Logging;

namespace Agent.Plugins.K8sTopologySync.Services.Implementation
{
    public class EventLoggerSevice<T> : IEventLoggerSevice
        where T : class
    {
        private readonly ILogger<T> _logger;
        private readonly IStreamDataCollectorApiHttpService _streamDataCollectorApiHttpService;

        public EventLoggerSevice(
            ILogger<T> logger,
            IStreamDataCollectorApiHttpService streamDataCollectorApiHttpService)
        {
            _logger = logger;
            _streamDataCollectorApiHttpService = streamDataCollectorApiHttpService;
        }

        /// <summary>
        /// Writes to the local logger only; the method has no await, so the task it returns is
        /// already complete.
        /// </summary>
        public async Task SendConsoleLog(string message)
        {
            _logger.LogInformation(message);
        }

        public async Task SendLog(IEventLoggerSeviceConfig config, LogEvent logEvent)
        {
            // The check compares enum levels, so an event is kept when its level is at or below
            // the configured one.
            if (config.SyncLogLevel < logEvent.Level)
            {
                return;
            }

            // Overwrites the event's Time with the moment of sending, changing the caller's
            // object.
            logEvent.Time = DateTime.Now;

            _logger.LogInformation(logEvent.ToJsonString(useCamelCasePropertyNameResolver: true));
            await PushLogEvent(config, logEvent);
        }

        private async Task PushLogEvent(IEventLoggerSeviceConfig config, LogEvent logEvent)
        {
            await _streamDataCollectorApiHttpService.PushEvents(config.StreamKey, new List<LogEvent>() { logEvent }, config.UserspaceId);
        }
    }
}
