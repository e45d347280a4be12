namespace Agent.Plugins.K8sTopologySync.Models
{
    /// <summary>
    /// Plug-in settings bound from the host's configuration.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Address of the Monq API that receives the stream data.
        /// </summary>
        public string BaseUri { get; set; }
    }
}
