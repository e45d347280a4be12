/*
 * Reads all resources of one kind from the Kubernetes API list endpoints, following continue
 * tokens page by page and collecting each item's uid and compact JSON into a ResourceIdModel. The
 * ResourcePaths map picks the endpoint from the config's kind. The config supplies the base URI,
 * the page size and an optional bearer token. One factory client serves every page, and a failed
 * page throws, discarding what was already read.
 */
using System.Net.Http.Headers;
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Agent.Plugins.K8sTopologySync.HttpServices.Implementation
{
    public class K8sHttpService : IK8sHttpService
    {
        /// <summary>
        /// Core kinds live under api/v1 and workload kinds under the apps group; each of the eight
        /// ResourceKind values has an entry.
        /// </summary>
        private static readonly Dictionary<ResourceKind, string> ResourcePaths = new()
        {
            { ResourceKind.Nodes, "api/v1/nodes" },
            { ResourceKind.Namespaces, "api/v1/namespaces" },
            { ResourceKind.Pods, "api/v1/pods" },
            { ResourceKind.PersistentVolumes, "api/v1/persistentvolumes" },
            { ResourceKind.Deployments, "apis/apps/v1/deployments" },
            { ResourceKind.DaemonSets, "apis/apps/v1/daemonsets" },
            { ResourceKind.ReplicaSets, "apis/apps/v1/replicasets" },
            { ResourceKind.StatefulSets, "apis/apps/v1/statefulsets" },
        };

        private readonly IHttpClientFactory _httpClientFactory;

        public K8sHttpService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Reads every resource of the config's kind, page by page, until the "continue" token comes back empty.
        /// </summary>
        public async Task<ResourceIdModel<T>> GetResources<T>(IResourceServiceConfig config, CancellationToken cancellationToken)
            where T : Resource, new()
        {
            var client = _httpClientFactory.CreateClient();
            var result = new ResourceIdModel<T>();
            string continueToken = null;

            do
            {
                var uri = $"{config.K8s.ApiUri.TrimEnd('/')}/{ResourcePaths[config.ResourceKind]}?limit={config.K8s.Limit}";
                if (!string.IsNullOrEmpty(continueToken))
                {
                    // The token is escaped so that reserved characters in it reach the server
                    // intact.
                    uri += $"&continue={Uri.EscapeDataString(continueToken)}";
                }

                using var request = new HttpRequestMessage(HttpMethod.Get, uri);
                // With no token, the request goes out without an Authorization header.
                if (!string.IsNullOrEmpty(config.K8s.Token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", config.K8s.Token);
                }

                using var response = await client.SendAsync(request, cancellationToken);
                response.EnsureSuccessStatusCode();

                var page = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
                foreach (var item in page["items"])
                {
                    // Guid.Parse throws if metadata.uid is missing or not a GUID.
                    result.Resources.Add(new T { Uid = Guid.Parse((string)item["metadata"]["uid"]), Json = item.ToString(Formatting.None) });
                }

                // A missing metadata object yields null and ends the loop, just as an empty token
                // does.
                continueToken = (string)page["metadata"]?["continue"];
            }
            while (!string.IsNullOrEmpty(continueToken));

            return result;
        }
    }
}
