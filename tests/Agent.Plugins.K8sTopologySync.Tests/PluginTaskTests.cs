/*
 * Drives the plug-in end to end through TestHost: each test sets the items the fake API serves,
 * runs the strategy one or more times, then checks the requests in Reads and the events in Pushed.
 * Runs on one host share its stream key and so its resource cache, which is what lets the
 * second-run tests compare against the first run.
 */
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs;
using Agent.Plugins.K8sTopologySync.Models.DbEntities;
using Agent.Plugins.K8sTopologySync.Models.Events;
using Agent.Plugins.K8sTopologySync.Models.Resources;
using Agent.Plugins.K8sTopologySync.Services;
using Agent.Plugins.K8sTopologySync.Services.Implementation;
using Microsoft.Extensions.DependencyInjection;

namespace Agent.Plugins.K8sTopologySync.Tests
{
    public class PluginTaskTests
    {
        /// <summary>
        /// Key of the pods list in TestHost.Items: the request path without its leading slash.
        /// </summary>
        private const string PodsPath = "api/v1/pods";

        [Fact]
        public void Bootstrap_RegistersTheStrategyThatPluginTaskNames()
        {
            // Uses the library HttpClient factory instead of a TestHost, so only the bootstrap's
            // own registrations are under test.
            var services = TestHost.ResolveServices(new ServiceCollection().AddLogging().AddHttpClient());

            Assert.IsType<PluginTaskStrategy>(TestHost.ResolveStrategy(services));
        }

        /// <summary>
        /// An empty apiUri in the k8s group is reported under its own name beside the group; a
        /// userspaceId of "abc" that cannot convert is reported under conversionError. In both
        /// cases nothing is read and the result is empty.
        /// </summary>
        [Theory]
        [InlineData("k8s", "apiUri", "", "apiUri")]
        [InlineData(null, "userspaceId", "abc", "conversionError")]
        public async Task InvalidParameter_EndsWithValidateParamsFail_WithoutReading(string group, string name, string value, string reportedKey)
        {
            var host = new TestHost();
            var variables = host.Variables();
            var target = group == null ? variables : (Dictionary<string, object>)variables[group];
            target[name] = value;

            var result = await host.Run(variables);

            Assert.Empty(result);
            Assert.Empty(host.Reads);
            // The failed ValidateParams step is the next-to-last push; the last is the Script-type
            // error that ends the task.
            var validateFail = host.Pushed[^2];
            Assert.Equal("ValidateParams", (string)validateFail["additinalMessages"]["stepName"]);
            Assert.Equal("Error", (string)validateFail["level"]);
            Assert.Contains(name, validateFail["additinalMessages"][reportedKey].ToString(), StringComparison.OrdinalIgnoreCase);
            if (group != null)
            {
                Assert.NotNull(validateFail["additinalMessages"][group]);
            }

            Assert.Equal("Script", (string)host.Pushed[^1]["type"]);
            Assert.Equal("Error", (string)host.Pushed[^1]["level"]);
        }

        [Fact]
        public async Task Sync_ReadsEveryPage_AndPushesInBatches()
        {
            var host = new TestHost();
            host.Items[PodsPath] = Enumerable.Range(1, 5).Select(x => TestHost.Item(x)).ToList();

            // Five items with limit 2 are read from offsets 0, 2 and 4, and the third page answers
            // an empty continue. With batch size 2 the events cover indexes 0-2, 2-4 and 4-5, with
            // the last index exclusive and 3, 1 and 0 items remaining.
            await host.Run(host.Variables(limit: 2, batchSize: 2));

            Assert.Equal(new[] { "?limit=2", "?limit=2&continue=2", "?limit=2&continue=4" }, host.Reads.Select(x => x.RequestUri.Query));
            Assert.All(host.Reads, x => Assert.Equal("Bearer secret", x.Headers.Authorization.ToString()));
            Assert.Equal(Enumerable.Range(1, 5).Select(TestHost.Uid), host.PushedUids("Existing"));
            var batches = host.Pushed.Where(x => x["entryType"] != null)
                .Select(x => ((int)x["firstItemIndex"], (int)x["lastItemIndex"], (int)x["remainingItemsCount"]));
            Assert.Equal(new[] { (0, 2, 3), (2, 4, 1), (4, 5, 0) }, batches);
            // Every push goes to the configured BaseUri with the stream key in the query and
            // userspaceId 7 as its header.
            Assert.All(host.PushTargets, x => Assert.Equal($"{TestHost.StreamUri}/api/stream-data?streamKey={host.StreamKey} 7", x));
            Assert.Equal("Info", (string)host.Pushed[^1]["level"]);
        }

        /// <summary>
        /// The second run changes uid 1's version, keeps 3, adds 4 and drops 2. Partial pushes only
        /// the changed and new uids, Complete pushes all three present, and both report 2 as
        /// Missing.
        /// </summary>
        [Theory]
        [InlineData("Partial", new[] { 1, 4 })]
        [InlineData("Complete", new[] { 1, 3, 4 })]
        public async Task SecondRun_PushesTheChange_OrEverything_AndTheRemoved(string type, int[] existing)
        {
            var host = new TestHost();
            host.Items[PodsPath] = new() { TestHost.Item(1), TestHost.Item(2), TestHost.Item(3) };
            await host.Run(host.Variables(type: type));
            Assert.Equal(3, host.PushedUids("Existing").Count);

            // Only the pushes are cleared; the first run's cache stays because the stream key is
            // the same.
            host.Pushed.Clear();
            host.Items[PodsPath] = new() { TestHost.Item(1, "2"), TestHost.Item(3), TestHost.Item(4) };
            await host.Run(host.Variables(type: type));

            Assert.Equal(existing.Select(TestHost.Uid).OrderBy(x => x), host.PushedUids("Existing").OrderBy(x => x));
            Assert.Equal(new[] { TestHost.Uid(2) }, host.PushedUids("Missing"));
        }

        [Fact]
        public async Task Kinds_ReadTheirOwnPath_AndKeepTheirOwnCache()
        {
            var host = new TestHost();
            host.Items[PodsPath] = new() { TestHost.Item(1) };
            host.Items["apis/apps/v1/deployments"] = new() { TestHost.Item(2) };

            await host.Run(host.Variables());
            // Deployments come from their apps/v1 path. The third run, back on pods, pushes
            // nothing because uid 1 is cached unchanged, and no run reports the other kind's uid
            // as missing.
            await host.Run(host.Variables(resourceKind: "Deployments"));
            await host.Run(host.Variables());

            Assert.Equal(new[] { TestHost.Uid(1), TestHost.Uid(2) }, host.PushedUids("Existing"));
            Assert.Empty(host.PushedUids("Missing"));
        }

        [Fact]
        public async Task FailingApi_IsTriedRetryMaxCountTimes_ThenTheTaskFails()
        {
            // With retryMaxCount 2 from Variables, the task reads twice and logs the 500 message
            // once per try. It then logs a Minimal GetResources step and ends with two Error
            // events and no resources.
            var host = new TestHost { Failing = true };

            var result = await host.Run(host.Variables());

            Assert.Empty(result);
            Assert.Equal(2, host.Reads.Count);
            Assert.Equal(2, host.Pushed.Count(x => (string)x["additinalMessages"]["message"] == "Response status code does not indicate success: 500 (Internal Server Error)."));
            Assert.Contains(host.Pushed, x => (string)x["additinalMessages"]["stepName"] == "GetResources" && (string)x["level"] == "Minimal");
            Assert.Equal(new[] { "Error", "Error" }, host.Pushed.TakeLast(2).Select(x => (string)x["level"]));
            Assert.Empty(host.PushedUids("Existing"));
        }

        [Fact]
        public async Task EventLogger_PushesEventsUpToTheSyncLogLevel()
        {
            var host = new TestHost();
            // At the Info sync level, Error and Info events are pushed while Debug and Verbose are
            // dropped.
            var config = new TopologySyncConfig { StreamKey = host.StreamKey, Sync = new SyncConfig { LogLevel = LogLevel.Info } };
            var logger = host.Services.CreateScope().ServiceProvider.GetRequiredService<IEventLoggerSevice>();

            foreach (var level in new[] { LogLevel.Error, LogLevel.Info, LogLevel.Debug, LogLevel.Verbose })
            {
                await logger.SendLog(config, new LogEvent(config) { Level = level });
            }

            Assert.Equal(new[] { "Error", "Info" }, host.Pushed.Select(x => (string)x["level"]));
        }

        [Fact]
        public async Task CacheUpdateAndDelete_ChangeTheCacheTheSyncUses()
        {
            var host = new TestHost();
            host.Items[PodsPath] = new() { TestHost.Item(1), TestHost.Item(2), TestHost.Item(3) };
            await host.Run(host.Variables());
            var config = new TopologySyncConfig { StreamKey = host.StreamKey, ResourceKind = ResourceKind.Pods };
            var cache = (SqliteResourceCacheService)host.Services.CreateScope().ServiceProvider.GetRequiredService<IResourceCacheService>();

            // Uid 1 is deleted and written back at version 2. The next run serves that version and
            // is expected to push uids 2 and 3 but not uid 1.
            await cache.Delete<PodResource, PodTempResource>(config, new List<Guid> { TestHost.Uid(1) });
            var changed = TestHost.Item(1, "2");
            await cache.Update<PodResource, PodTempResource>(config, new List<Resource> { new() { Uid = TestHost.Uid(1), Json = changed.ToString(Newtonsoft.Json.Formatting.None) } });
            host.Pushed.Clear();
            host.Items[PodsPath] = new() { changed, TestHost.Item(2), TestHost.Item(3) };
            await host.Run(host.Variables());

            Assert.Equal(new[] { TestHost.Uid(2), TestHost.Uid(3) }, host.PushedUids("Existing"));
        }
    }
}
