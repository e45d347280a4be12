/*
 * The plug-in's own log levels, from Minimal to Verbose, apart from Microsoft.Extensions.Logging.
 */
namespace Agent.Plugins.K8sTopologySync.Models
{
    public enum LogLevel
    {
        Minimal,
        Error,
        Info,
        Debug,
        Verbose
    }
}
