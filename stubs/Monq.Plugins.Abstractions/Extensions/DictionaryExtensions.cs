// Stand-in for the Monq agent's contract library: turns task variables into a typed object by a JSON round trip.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Monq.Plugins.Abstractions.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// With the camel-case resolver a value that does not convert is skipped and keeps its default;
        /// with the default resolver it throws.
        /// </summary>
        public static T ToObject<T>(this IDictionary<string, object> variables, bool useCamelCasePropertyNameResolver = true)
        {
            var settings = new JsonSerializerSettings();
            if (useCamelCasePropertyNameResolver)
            {
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                settings.Error = (_, args) => args.ErrorContext.Handled = true;
            }

            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(variables), settings);
        }
    }
}
