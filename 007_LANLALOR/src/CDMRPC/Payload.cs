/*
 * Carries a string Id and copies it to and from a binary stream, with ReadFrom reading in the same
 * order WriteTo writes.
 */
using System.IO;

namespace CDMRPC
{
    public class Payload
    {
        public string Id { get; set; }

        public virtual void ReadFrom(BinaryReader reader)
        {
            Id = reader.ReadString();
        }

        public virtual void WriteTo(BinaryWriter writer)
        {
            writer.Write(Id);
        }
    }
}
