// Stand-in for the Monq agent's contract library: the strategy the agent runs for each task.
namespace Monq.Plugins.Abstractions
{
    public interface IPluginTaskStrategy
    {
        Task<IDictionary<string, object>> Run(IDictionary<string, object> variables, IEnumerable<string> securedVariables, CancellationToken cancellationToken);
    }
}
