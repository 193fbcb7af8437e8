/*
 * Renames the Params and Result properties of a generic wrapper to the Title from T's JsonObject
 * attribute, so one wrapper class can emit a different key per payload type. Every other property
 * keeps the name the default resolver gives it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto
{
    public class GenericContractResolver<T> : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // For example, T marked [JsonObject(Title = "guest")] turns the "params" key into
            // "guest".
            if ("Params".Equals(property.UnderlyingName))
            {
                // Attributes are read from T itself, not from the property's declared type;
                // without a JsonObjectAttribute the default name stays.
                var attrs = System.Attribute.GetCustomAttributes(typeof(T));
                foreach (var attr in attrs)
                {
                    var objectAttr = attr as JsonObjectAttribute;
                    if (null != objectAttr)
                        property.PropertyName = objectAttr.Title;
                }
            }

            if ("Result".Equals(property.UnderlyingName))
            {
                var attrs = System.Attribute.GetCustomAttributes(typeof(T));
                foreach (var attr in attrs)
                {
                    var objectAttr = attr as JsonObjectAttribute;
                    if (null != objectAttr)
                        property.PropertyName = objectAttr.Title;
                }
            }

            return property;
        }
    }
}
