/*
 * Posts a batch of events to the stream data route of the configured base URI. The events go as
 * one camel-cased JSON array with enums by name, and the request carries the userspace id header.
 */
using System.Text;
using Agent.Plugins.K8sTopologySync.Extensions;
using Agent.Plugins.K8sTopologySync.Models;
using Microsoft.Extensions.Options;

namespace Agent.Plugins.K8sTopologySync.HttpServices.Implementation
{
    public class StreamDataCollectorApiHttpService : IStreamDataCollectorApiHttpService
    {
        private const string StreamDataRoute = "api/stream-data";
        private const string UserspaceIdHeader = "X-Userspace-Id";

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly Settings _settings;

        public StreamDataCollectorApiHttpService(IHttpClientFactory httpClientFactory, IOptions<Settings> settings)
        {
            _httpClientFactory = httpClientFactory;
            // The settings are read once, when the service is built.
            _settings = settings.Value;
        }

        /// <summary>
        /// Posts the events as one JSON array to the stream of the key.
        /// </summary>
        public async Task PushEvents<T>(string streamKey, IEnumerable<T> events, long userspaceId)
        {
            var uri = $"{_settings.BaseUri.TrimEnd('/')}/{StreamDataRoute}?streamKey={Uri.EscapeDataString(streamKey)}";
            using var request = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(events.ToJsonString(useCamelCasePropertyNameResolver: true), Encoding.UTF8, "application/json")
            };
            request.Headers.Add(UserspaceIdHeader, userspaceId.ToString());

            using var response = await _httpClientFactory.CreateClient().SendAsync(request);
            // A non-success status throws HttpRequestException, so the caller sees the push fail.
            response.EnsureSuccessStatusCode();
        }
    }
}
