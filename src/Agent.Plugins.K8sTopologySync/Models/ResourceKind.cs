/*
 * The kinds a task can sync; each maps to a list path in K8sHttpService.
 */
namespace Agent.Plugins.K8sTopologySync.Models
{
    public enum ResourceKind
    {
        Nodes,
        DaemonSets,
        Deployments,
        ReplicaSets,
        StatefulSets,
        PersistentVolumes,
        Pods,
        Namespaces
    }
}
