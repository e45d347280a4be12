/*
 * Plays both HTTP servers for the tests. Reads are recorded in Reads and answered from Items as
 * offset-paged lists, while POSTs are parsed and recorded as the plug-in's pushes. Tests build
 * Variables, call Run, then inspect Reads, PushTargets and Pushed, often through PushedUids.
 */
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Monq.Plugins.Abstractions;
using Newtonsoft.Json.Linq;

namespace Agent.Plugins.K8sTopologySync.Tests
{
    /// <summary>
    /// Joins the plug-in as the agent does, with a Kubernetes API (paged by offset) and a stream behind the HttpClient factory.
    /// Each host has its own stream key, so its runs never share a cache with another test's.
    /// </summary>
    public class TestHost : HttpMessageHandler, IHttpClientFactory
    {
        /// <summary>
        /// Only the path of a read is looked at, so this host name just has to form a valid URI.
        /// </summary>
        public const string ApiUri = "http://k8s.test";
        public const string StreamUri = "http://stream.test";

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        public string StreamKey { get; } = Guid.NewGuid().ToString("N");
        public Dictionary<string, List<JObject>> Items { get; } = new();
        public bool Failing { get; set; }
        /// <summary>
        /// Every GET in order, including the ones answered with 500.
        /// </summary>
        public List<HttpRequestMessage> Reads { get; } = new();
        /// <summary>
        /// One "uri userspaceId" string per POST.
        /// </summary>
        public List<string> PushTargets { get; } = new();
        public List<JObject> Pushed { get; } = new();
        public IServiceProvider Services { get; }

        public TestHost()
        {
            // Registering this object as the factory makes every client the plug-in creates send
            // through SendAsync.
            Services = ResolveServices(new ServiceCollection().AddLogging().AddSingleton<IHttpClientFactory>(this));
        }

        public static IServiceProvider ResolveServices(IServiceCollection services)
        {
            // BaseUri here plays the part of --BaseUri on the agent's command line.
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["BaseUri"] = StreamUri })
                .Build();
            new PluginTaskBootstrap().RegisterServiceProvider(services, configuration);
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Each call resolves from a new scope, so each Run gets fresh scoped services.
        /// </summary>
        public static IPluginTaskStrategy ResolveStrategy(IServiceProvider services) =>
            (IPluginTaskStrategy)services.CreateScope().ServiceProvider.GetRequiredService(new PluginTaskBootstrap().PluginTask.StrategyType);

        public Task<IDictionary<string, object>> Run(Dictionary<string, object> variables) =>
            ResolveStrategy(Services).Run(variables, Array.Empty<string>(), CancellationToken.None);

        /// <summary>
        /// A retryIntervalSec of 0 keeps retries short, the token produces "Bearer secret" on
        /// reads, and userspaceId 7 becomes the pushes' header.
        /// </summary>
        public Dictionary<string, object> Variables(string resourceKind = "Pods", string type = "Partial", int limit = 500, int batchSize = 100) => new()
        {
            ["streamKey"] = StreamKey,
            ["userspaceId"] = 7,
            ["resourceKind"] = resourceKind,
            ["k8s"] = new Dictionary<string, object> { ["apiUri"] = ApiUri, ["token"] = "secret", ["limit"] = limit },
            ["sync"] = new Dictionary<string, object> { ["retryMaxCount"] = 2, ["retryIntervalSec"] = 0, ["logLevel"] = "Info" },
            ["sendEvents"] = new Dictionary<string, object> { ["type"] = type, ["batchSize"] = batchSize },
        };

        public static JObject Item(int id, string version = "1") =>
            JObject.FromObject(new { metadata = new { uid = Uid(id), name = $"item-{id}" }, spec = new { version } });

        /// <summary>
        /// The id fills only the first field, for example Uid(1) =
        /// 00000001-0000-0000-0000-000000000000.
        /// </summary>
        public static Guid Uid(int id) => new(id, 0, 0, new byte[8]);

        /// <summary>
        /// The uids of the resources pushed with the entry type, in push order.
        /// </summary>
        public List<Guid> PushedUids(string entryType) => Pushed
            .Where(x => (string)x["entryType"] == entryType)
            .SelectMany(x => x["resources"].Select(r => (Guid)r["metadata"]["uid"]))
            .ToList();

        /// <summary>
        /// The handler is not disposed with the client, so the host stays usable across runs.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, disposeHandler: false);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Method == HttpMethod.Post)
            {
                // GetValues throws when the header is absent, so a push without a userspace id
                // fails the test.
                PushTargets.Add($"{request.RequestUri} {string.Join(",", request.Headers.GetValues("X-Userspace-Id"))}");
                Pushed.AddRange(JArray.Parse(await request.Content.ReadAsStringAsync(cancellationToken)).Cast<JObject>());
                return new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            }

            Reads.Add(request);
            var path = request.RequestUri.AbsolutePath.TrimStart('/');
            // An unknown path is answered with 500 as well.
            if (Failing || !Items.TryGetValue(path, out var items))
            {
                return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }

            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            var start = int.Parse(query["continue"] ?? "0");
            var limit = int.Parse(query["limit"]);
            // Continue is the start offset. With 5 items and limit 2, offset 4 yields one item and
            // an empty continue. Every read must carry a limit.
            var next = start + limit < items.Count ? (start + limit).ToString() : "";
            var page = new JObject { ["metadata"] = new JObject { ["continue"] = next }, ["items"] = new JArray(items.Skip(start).Take(limit)) };
            return new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent(page.ToString()) };
        }
    }
}
