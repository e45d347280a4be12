// Runs one task of the plug-in the way the Monq agent does, and no more: configuration from the command line
// (--BaseUri), console logging and the HttpClient factory from the host, the plug-in's registrations, the strategy
// resolved from PluginTask in a scope, one Run with the variables of the JSON file given as --Task.
// Run: dotnet run --project examples/RunTask -- --BaseUri http://127.0.0.1:5090 --Task examples/RunTask/pods-partial.json
using Agent.Plugins.K8sTopologySync;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Monq.Plugins.Abstractions;
using Newtonsoft.Json;

var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
var bootstrap = new PluginTaskBootstrap();
var services = new ServiceCollection()
    .AddLogging(x => x.AddConsole().AddFilter("System.Net.Http", LogLevel.Warning))
    .AddHttpClient();
bootstrap.RegisterServiceProvider(services, configuration);

var variables = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(configuration["Task"]));
IDictionary<string, object> result;
using (var provider = services.BuildServiceProvider())
using (var scope = provider.CreateScope())
{
    var strategy = (IPluginTaskStrategy)scope.ServiceProvider.GetRequiredService(bootstrap.PluginTask.StrategyType);
    result = await strategy.Run(variables, Array.Empty<string>(), CancellationToken.None);
}

Console.WriteLine($"{bootstrap.PluginTask.Name} ({bootstrap.PluginTask.Command}) returned: {JsonConvert.SerializeObject(result)}");
