/*
 * Serializes any object to JSON with Newtonsoft.Json, writing enums as their names; the stream
 * sender calls it with camel casing for event payloads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Agent.Plugins.K8sTopologySync.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Serializes the object to JSON, enums by name.
        /// </summary>
        public static string ToJsonString(this object value, bool useCamelCasePropertyNameResolver)
        {
            var settings = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };
            // With the flag, property names and dictionary keys are camel-cased, e.g. SyncUuid
            // becomes syncUuid; without it they keep their declared casing.
            if (useCamelCasePropertyNameResolver)
            {
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            }

            return JsonConvert.SerializeObject(value, settings);
        }
    }
}
