/*
 * The Type carried by a LogEvent, either Script or Step.
 */
namespace Agent.Plugins.K8sTopologySync.Models
{
    public enum ScriptType
    {
        Script,
        Step
    }
}
