/*
 * Empty Resource subclasses, a stored type and a temp type for each of the eight kinds. Each pair
 * gives the cache service two distinct types for the same uid and JSON shape.
 */
using Agent.Plugins.K8sTopologySync.Models.Resources;

namespace Agent.Plugins.K8sTopologySync.Models.DbEntities
{
    // Per resource kind: the resources stored in the cache and the temp ones obtained in the current run.
    public class NodeResource : Resource { }
    /// <summary>
    /// A new kind also needs its path in K8sHttpService.ResourcePaths, or reading it throws
    /// KeyNotFoundException.
    /// </summary>
    public class NodeTempResource : Resource { }
    public class DaemonSetResource : Resource { }
    public class DaemonSetTempResource : Resource { }
    public class DeploymentResource : Resource { }
    public class DeploymentTempResource : Resource { }
    public class ReplicaSetResource : Resource { }
    public class ReplicaSetTempResource : Resource { }
    public class StatefulSetResource : Resource { }
    public class StatefulSetTempResource : Resource { }
    public class PersistentVolumeResource : Resource { }
    public class PersistentVolumeTempResource : Resource { }
    public class PodResource : Resource { }
    public class PodTempResource : Resource { }
    public class NamespaceResource : Resource { }
    public class NamespaceTempResource : Resource { }
}
