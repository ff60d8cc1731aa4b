/*
 * Generic JSON helpers built on DataContractJsonSerializer, converting through UTF-8 bytes in a
 * MemoryStream in both directions.
 */
namespace FENDAVIO.Model {
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;

    /// <summary>
    /// Class to provide Serializer and Deserialize methods for web json calls
    /// </summary>
    public static class JSONSerializer<TType> where TType : class {
        public static string Serialize(TType instance) {
            DataContractJsonSerializer serialized = new DataContractJsonSerializer(typeof(TType));
            using (MemoryStream stream = new MemoryStream()) {
                serialized.WriteObject(stream, instance);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static TType Deserialize(string json) {

            // A null json makes GetBytes throw ArgumentNullException before any parsing starts.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json))) {
                DataContractJsonSerializer deserialized = new DataContractJsonSerializer(typeof(TType));
                // The as cast returns null instead of throwing when ReadObject yields no TType, as
                // with a JSON null literal.
                return deserialized.ReadObject(stream) as TType;
            }
        }
    }
}
