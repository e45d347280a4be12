// Stand-in for the Monq agent's contract library: the entry point the agent loads from a plug-in.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Monq.Plugins.Abstractions.Models;

namespace Monq.Plugins.Abstractions
{
    public interface IPluginTaskBootstrap
    {
        PluginTask PluginTask { get; }

        void RegisterServiceProvider(IServiceCollection services, IConfiguration configuration);
    }
}
