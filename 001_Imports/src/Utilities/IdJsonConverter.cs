/*
 * Serializes any id value as a nullable long. Deserializes by reading a nullable long and passing
 * it to the target type's constructor, unwrapping Nullable<T> to T first, and a JSON null yields
 * null.
 */
namespace Imports.Utilities;

using System;

using Newtonsoft.Json;

/// <summary>
/// For Ids serialization/deserialization
/// </summary>
public class IdJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => true;

    /// <summary>
    /// Casting through dynamic requires a conversion from the value's runtime type to long?.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => serializer.Serialize(writer, (long?)((dynamic) value));

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var val = serializer.Deserialize<long?>(reader);

        var actualType = Nullable.GetUnderlyingType(objectType);
        return val.HasValue ? Activator.CreateInstance(actualType ?? objectType, val) : null;
    }

    public override bool CanRead => true;

    public override bool CanWrite => true;
}
