/*
 * A Json.NET contract resolver that puts every object's members in order of their JSON property
 * name, so member order does not depend on declaration order.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Framework.IO.DocumentService
{
    /// <summary>
    /// Object member resolver that orders the properties by name
    /// </summary>
    public class OrderedContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            // Sorting happens after the default resolver has built the list, so only the order
            // changes.
            IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization)
                                                 .OrderBy(p => p.PropertyName)
                                                 .ToList();

            return properties;
        }
    }
}
