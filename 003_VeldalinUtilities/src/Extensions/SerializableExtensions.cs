/*
 * Wraps Newtonsoft.Json with one shared settings object for serializing and deserializing. Some
 * variants build fresh settings instead: one drops get-only properties through
 * WritablePropertiesOnlyResolver, and the Try methods report errors rather than throwing.
 * _CreateDefaultSerializerSettings builds the shared settings once and also serves as the template
 * for every fresh copy.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Veldalin.Utilities.Extensions
{
    public static class SerializableExtensions
    {
        private static readonly JsonSerializerSettings _jsonSettings = _CreateDefaultSerializerSettings();
        
        /// <summary>
        /// These settings write $id/$ref markers for repeated objects and arrays so shared
        /// references and loops round-trip. They also make unknown JSON members an error when
        /// reading.
        /// </summary>
        private static JsonSerializerSettings _CreateDefaultSerializerSettings() {
            return new JsonSerializerSettings
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Arrays | PreserveReferencesHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                TypeNameHandling = TypeNameHandling.None,
                MissingMemberHandling = MissingMemberHandling.Error
            };
        }

        public static string Serialize(this object obj)
        {
            return JsonConvert.SerializeObject(obj, _jsonSettings);
        }

        public static string Serialize(this object obj, bool ignoreGetOnlyProperties)
        {
            if (!ignoreGetOnlyProperties)
            {
                return obj.Serialize();
            }

            // Using a fresh copy leaves the shared settings unchanged for other callers.
            var customJsonSettings = _CreateDefaultSerializerSettings();
            customJsonSettings.ContractResolver = new WritablePropertiesOnlyResolver();

            return JsonConvert.SerializeObject(obj, customJsonSettings);
        }

        public static T Deserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _jsonSettings);
        }

        public static object Deserialize(this string json)
        {
            return JsonConvert.DeserializeObject(json, _jsonSettings);
        }

        public static bool TryDeserialize<T>(this string json, out T output)
        {
            bool result = true;
            var deserializeSettings = _CreateDefaultSerializerSettings();
            // The handler marks each error handled so parsing continues; the method then returns
            // false, and output may be partly filled or default. Settings are built per call
            // because the handler captures this call's result.
            deserializeSettings.Error = (sender, args) =>
            {
                result = false;
                args.ErrorContext.Handled = true;
            };
            output = JsonConvert.DeserializeObject<T>(json, deserializeSettings);
            return result;
        }

        public static bool TryDeserializeAnonymousType<T>(this string json, T anonymousTypeObject, out T output)
        {
            bool result = true;
            var deserializeSettings = _CreateDefaultSerializerSettings();
            deserializeSettings.Error = (sender, args) =>
            {
                result = false;
                args.ErrorContext.Handled = true;
            };
            output = JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject, deserializeSettings);
            return result;
        }
    }

    class WritablePropertiesOnlyResolver : DefaultContractResolver
    {
        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            var properties = base.CreateProperties(type, memberSerialization);
            // Only properties with a setter survive, so get-only and computed properties are left
            // out of the JSON.
            return properties.Where(p => p.Writable).ToList();
        }

    }
}
