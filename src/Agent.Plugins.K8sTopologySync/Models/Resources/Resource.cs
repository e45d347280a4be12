namespace Agent.Plugins.K8sTopologySync.Models.Resources
{
    /// <summary>
    /// A Kubernetes resource: its uid and the JSON the API gave for it.
    /// </summary>
    public class Resource
    {
        public Guid Uid { get; set; }
        public string Json { get; set; }
    }
}
