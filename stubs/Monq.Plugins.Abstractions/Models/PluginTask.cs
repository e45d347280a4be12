// Stand-in for the Monq agent's contract library: the plug-in's name, command and strategy type.
namespace Monq.Plugins.Abstractions.Models
{
    public class PluginTask
    {
        public string Name { get; }
        public string Command { get; }
        public Type StrategyType { get; }

        public PluginTask(string name, string command, Type strategyType)
        {
            Name = name;
            Command = command;
            StrategyType = strategyType;
        }
    }
}
