/*
 * Creates new serializer options on every call, reading and writing enums as their names instead
 * of numbers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarriNia
{
    internal static class JsonSerializationTools
    {
        internal static JsonSerializerOptions GetJsonOptions() => new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() }
        };
    }
}
