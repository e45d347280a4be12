using System.ComponentModel.DataAnnotations;

namespace Agent.Plugins.K8sTopologySync.Models.Configs
{
    /// <summary>
    /// The "k8s" group: where and how to read the Kubernetes API.
    /// </summary>
    public class K8sConfig
    {
        [Required]
        public string ApiUri { get; set; }

        public string Token { get; set; }

        [Range(1, int.MaxValue)]
        public int Limit { get; set; } = 500;
    }
}
