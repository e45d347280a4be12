using Agent.Plugins.K8sTopologySync.Models.Resources;

namespace Agent.Plugins.K8sTopologySync.Models
{
    /// <summary>
    /// Resources of one kind read from the Kubernetes API.
    /// </summary>
    public class ResourceIdModel<T> where T : Resource
    {
        public List<T> Resources { get; set; } = new();
    }
}
