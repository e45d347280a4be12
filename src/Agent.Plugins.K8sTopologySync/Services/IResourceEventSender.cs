/*
 * Contract for sending resources grouped by EntryType, with the config giving the kind and the
 * batch size per event.
 */
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Resources;

namespace Agent.Plugins.K8sTopologySync.Services
{
    public interface IResourceEventSender
    {
        Task SendResourceEvents(IResourceEventSenderConfig config, Dictionary<EntryType, List<Resource>> resources);
    }
}
