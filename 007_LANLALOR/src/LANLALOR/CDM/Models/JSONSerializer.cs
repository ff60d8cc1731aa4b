/*
 * Converts DataContract-annotated objects to and from UTF-8 JSON text, working entirely in memory.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace LANLALOR.CDM.Models
{
    public static class JSONSerializer<TType> where TType : class
    {
        /// <summary>
        /// Builds a new serializer on every call, buffers the output, then decodes the bytes as
        /// UTF-8.
        /// </summary>
        public static string Serialize(TType instance)
        {
            var serializer = new DataContractJsonSerializer(typeof(TType));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, instance);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static TType Deserialize(string json)
        {
            // A null json makes GetBytes throw. A JSON null literal yields null from the as cast.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var serializer = new DataContractJsonSerializer(typeof(TType));
                return serializer.ReadObject(stream) as TType;
            }
        }
    }
}
