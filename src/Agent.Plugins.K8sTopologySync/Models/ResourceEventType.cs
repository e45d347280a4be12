/*
 * The value of sendEvents.type; SendEventsConfig defaults it to Partial.
 */
namespace Agent.Plugins.K8sTopologySync.Models
{
    public enum ResourceEventType
    {
        Partial,
        Complete
    }
}
