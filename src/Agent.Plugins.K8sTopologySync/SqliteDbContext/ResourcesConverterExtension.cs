/*
 * Copies resources into another Resource subtype, keeping only Uid and Json; every other property
 * of the new T keeps its default. The list form maps each item in input order.
 */
using Agent.Plugins.K8sTopologySync.Models.Resources;

namespace Agent.Plugins.K8sTopologySync.SqliteDbContext
{
    public static class ResourcesConverterExtension
    {
        public static List<T> MapTo<T>(this IEnumerable<Resource> resources) where T : Resource, new() =>
            resources.Select(MapTo<T>).ToList();
        
        public static T MapTo<T>(this Resource resource) where T : Resource, new()
        {
            return new T
            {
                Uid = resource.Uid,
                Json = resource.Json
            };
        }
    }
}
