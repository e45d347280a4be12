/*
 * Contract for pushing a batch of events to a userspace's stream.
 */
namespace Agent.Plugins.K8sTopologySync.HttpServices
{
    public interface IStreamDataCollectorApiHttpService
    {
        Task PushEvents<T>(string streamKey, IEnumerable<T> events, long userspaceId);
    }
}
