/*
 * Defines request kinds for the main RPC channel and for a file-watcher channel, plus file-watcher
 * request and response messages built on the base RPC messages. Each message writes the base
 * fields first, then its own: the request adds its kind as a 32-bit integer, and both add the JSON
 * body as a length-prefixed string. ReadFrom must consume fields in exactly the order WriteTo
 * emits them, or every later field is misread.
 */
using LANLALOR.CDM.Models.RPC.FileWatcher;
using Newtonsoft.Json.Linq;
using System.IO;

namespace LANLALOR.CDM.Models.RPC
{
    public enum RequestType
    {
        None,
        IsAlive,
        Unmap,
        Map,
        OpenManagedDialog,
        GetDrives,
        OpenExplorer,
        IsMapped,
        ShellDetection,
        OpenPreviewFileInSPO,
        MoveItem
    }

    public enum DialogTypes
    {
        ManagedDrive = 1,
    }
}

namespace LANLALOR.CDM.Models.RPC.FileWatcher
{
    public enum RequestType
    {
        None,
        AddWatch,
        KillWatch
    }


    public class Request : CDMRPC.Request
    {
        public RequestType RequestType { get; set; }
        public JObject RequestBody { get; set; }

        public override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            // Inside this namespace RequestType resolves to the file-watcher enum, not the RPC
            // one, so KillWatch travels as 2.
            RequestType = (RequestType)reader.ReadInt32();

            string body = reader.ReadString();
            if (string.IsNullOrEmpty(body))
                this.RequestBody = null;
            else
                this.RequestBody = JObject.Parse(body);

        }

        public override void WriteTo(BinaryWriter writer)
        {
            base.WriteTo(writer);
            writer.Write((int)RequestType);
            // A null body is sent as an empty string, which ReadFrom maps back to null.
            writer.Write(this.RequestBody?.ToString() ?? string.Empty);

        }

        
    }

    public class Response : CDMRPC.Response
    {
        public JObject ResponseBody { get; set; }

        public override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);

            string body = reader.ReadString();
            if (string.IsNullOrEmpty(body))
                this.ResponseBody = null;
            else
                this.ResponseBody = JObject.Parse(body);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            base.WriteTo(writer);
            writer.Write(this.ResponseBody?.ToString() ?? string.Empty);
        }
    }
}
