using System.Linq;
using Newtonsoft.Json.Linq;

namespace Framework.Utils
{
    public static class JSON
    {
        /// <summary>
        /// A copy with the properties of every object, at every depth, in ordinal name order, so
        /// metadata such as "$type" comes first, where Json.NET looks for it.
        /// </summary>
        public static JObject SortPropertiesAlphabetically(JObject obj)
        {
            return (JObject)Sort(obj);
        }

        private static JToken Sort(JToken token)
        {
            JObject obj = token as JObject;
            if (obj != null)
            {
                JObject sorted = new JObject();
                foreach (JProperty property in obj.Properties().OrderBy(p => p.Name, System.StringComparer.Ordinal))
                {
                    sorted.Add(property.Name, Sort(property.Value));
                }
                return sorted;
            }
            JArray array = token as JArray;
            if (array != null)
            {
                return new JArray(array.Select(Sort));
            }
            return token.DeepClone();
        }
    }
}
