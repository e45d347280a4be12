/*
 * The optional State of a LogEvent; its constructor leaves it null unless one is given.
 */
namespace Agent.Plugins.K8sTopologySync.Models
{
    public enum TaskStepState
    {
        Begin,
        End
    }
}
