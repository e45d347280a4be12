using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;

namespace Agent.Plugins.K8sTopologySync.Extensions
{
    public static class ConfigExtensions
    {
        /// <summary>
        /// Returns the path of the SQLite cache of the config's stream key and resource kind,
        /// in a "cache" folder beside the assembly, which is created when missing.
        /// One file per kind: every kind's context names its tables alike.
        /// </summary>
        public static string PrepareDbPath(this IResourceCacheConfig config)
        {
            var folder = Path.Combine(Path.GetDirectoryName(typeof(ConfigExtensions).Assembly.Location), "cache");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, $"{config.StreamKey}_{config.ResourceKind}.db");
        }
    }
}
