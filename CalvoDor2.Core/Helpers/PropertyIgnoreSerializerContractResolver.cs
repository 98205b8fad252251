using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CalvoDor2.Core.Helpers
{
    /// <summary>
    /// Leaves chosen JSON properties out when serializing; a property is named by its JSON name
    /// on the type that declares it, and the choice also applies to derived types.
    /// </summary>
    public class PropertyIgnoreSerializerContractResolver : DefaultContractResolver
    {
        private readonly Dictionary<Type, HashSet<string>> _ignores = new Dictionary<Type, HashSet<string>>();

        public void IgnoreProperty(Type type, params string[] jsonPropertyNames)
        {
            if (!_ignores.ContainsKey(type))
            {
                _ignores[type] = new HashSet<string>();
            }

            foreach (var name in jsonPropertyNames)
            {
                _ignores[type].Add(name);
            }
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (IsIgnored(property.DeclaringType, property.PropertyName))
            {
                property.Ignored = true;
            }
            return property;
        }

        private bool IsIgnored(Type type, string jsonPropertyName)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (_ignores.TryGetValue(t, out var names) && names.Contains(jsonPropertyName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
