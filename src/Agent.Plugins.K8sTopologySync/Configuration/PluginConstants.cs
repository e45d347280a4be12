namespace Agent.Plugins.K8sTopologySync.Configuration
{
    public static class PluginConstants
    {
        /// <summary>
        /// Task parameters reported in the task begin event (never the "k8s" group: it holds the token).
        /// </summary>
        public static readonly string[] TaskExpectedParameterNames =
        {
            "streamKey",
            "userspaceId",
            "resourceKind",
            "sync.retryMaxCount",
            "sync.retryIntervalSec",
            "sync.logLevel",
            "sendEvents.type",
            "sendEvents.batchSize",
        };
    }
}
