/*
 * Declares how task variables become a typed ConfigBase config and how that config is then
 * validated.
 */
using Agent.Plugins.K8sTopologySync.Models.Configs;

namespace Agent.Plugins.K8sTopologySync.Services
{
    public interface IConfigService
    {
        T ConvertToConfig<T>(IDictionary<string, object> variables) where T : ConfigBase, new();

        Task ValidateParams<T>(T config, IDictionary<string, object> variables) where T : ConfigBase, new();
    }
}
