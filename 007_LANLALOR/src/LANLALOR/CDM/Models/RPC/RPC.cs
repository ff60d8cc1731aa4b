/*
 * Request and response types for commands exchanged between processes, plus JSONRequest and
 * JSONResponse, which carry a command over a binary stream as a type code and a JSON object. The
 * typed classes only hold each command's fields. Each response constructor sets every property at
 * once, and most take an optional trailing message. On the wire, each side must read fields in
 * exactly the order the other writes them, or every field after the first mismatch is misread.
 */
using LANLALOR.CDM.Models.SyncClientDetection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace LANLALOR.CDM.Models.RPC
{
    // holder for the rpc commands
    // Class definitions should match up across all implementations.
   
    #region Requests
    public class RequestIsAlive
    {
        public bool ForceResponse { get; set; }
        /// <summary>
        /// Has a counterpart in ResponseIsAlive, so a reply can return the caller's value and be
        /// paired with its request.
        /// </summary>
        public string UniqueId { get; set; }
    }


    public class RequestMap
    {
        public string DriveLetter { get; set; }
        public string Path { get; set; }
        public string FriendlyName { get; set; }
    }

    public class RequestUnMap
    {
        public string Path { get; set; }
    }

    public class RequestOpenPreviewInSPO
    {
        /// <summary>
        /// Identifies the drive mapping by Guid, in the same form as lanlalorId on
        /// MappingDataGeneric.
        /// </summary>
        public Guid driveMappingId { get; set; }
        public string Path { get; set; }
    }

    public class RequestExplorer
    {
        public string Path { get; set; }
    }

    public class RequestIsMapped
    {
        public string Path { get; set; }
        public string DriveLetter { get; set; }

    }

    public class RequestOpenDialog
    {
        public DialogTypes DialogType { get; set; }
    }

    public class RequestMoveItem
    {
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public bool IsDirectory { get; set; }
    }
    #endregion

    #region Responses

    public class ResponseIsMapped
    {
        /// <summary>
        /// SPSiteId travels as a string, and TypeOfDrive is nullable so a reply can carry no drive
        /// type at all.
        /// </summary>
        public ResponseIsMapped(bool isMapped, string driveLetter, string path, string friendlyName, string sPSiteId, DriveType? typeOfDrive, string message = null)
        {
            this.IsMapped = isMapped;
            this.DriveLetter = driveLetter;
            this.Path = path;
            this.FriendlyName = friendlyName;
            this.SPSiteId = sPSiteId;
            this.TypeOfDrive = typeOfDrive;
            this.Message = message;
        }
        public bool IsMapped { get; set; }
        public string DriveLetter { get; set; }
        public string Path { get; set; }
        public string FriendlyName { get; set; }
        public string SPSiteId { get; set; }
        public DriveType? TypeOfDrive { get; set; }
        public string Message { get; set; }
    }
    public class ResponseShellDetection
    {
        /// <summary>
        /// Carries a whole list of generic mapping records, so one reply can describe every drive
        /// at once.
        /// </summary>
        public ResponseShellDetection(bool isAlive, List<MappingDataGeneric> allMappings, string message = null)
        {
            this.IsAlive = isAlive;
            this.AllMappings = allMappings;
            this.Message = message;
        }
        public bool IsAlive { get; set; }
        public List<MappingDataGeneric> AllMappings { get; set; }
        public string Message { get; set; }
    }

    public class ResponseIsAlive
    {
        public ResponseIsAlive(bool isAlive, int pID, string uniqueId, string message = null)
        {
            this.IsAlive = isAlive;
            this.PID = pID;
            this.UniqueId = uniqueId;
            this.Message = message;
        }
        public bool IsAlive { get; set; }
        public int PID { get; set; }
        public string UniqueId { get; set; }
        
        public string Message { get; set; }
    }


    public class ResponseMap
    {
        public ResponseMap(bool mapSuccessful, string driveLetter, string path, string friendlyName, string message = null)
        {
            this.MapSuccessful = mapSuccessful;
            this.DriveLetter = driveLetter;
            this.Path = path;
            this.FriendlyName = friendlyName;
            this.Message = message;
        }
        public bool MapSuccessful { get; set; }
        public string DriveLetter { get; set; }
        public string Path { get; set; }
        public string FriendlyName { get; set; }
        public string Message { get; set; }
    }

    public class ResponseUnMap
    {
        public ResponseUnMap(bool unmapSuccessful, string driveLetter, string message = null)
        {
            this.UnmapSuccessful = unmapSuccessful;
            this.DriveLetter = driveLetter;
            this.Message = message;
        }
        public bool UnmapSuccessful { get; set; }
        public string DriveLetter { get; set; }
        public string Message { get; set; }
    }

    public class ResponseExplorer
    {
        public ResponseExplorer(bool loadedSuccessfully, string driveLetter, string message = null)
        {
            this.LoadedSuccessfully = loadedSuccessfully;
            this.DriveLetter = driveLetter;
            this.Message = message;
        }
        public bool LoadedSuccessfully { get; set; }
        public string DriveLetter { get; set; }
        public string Message { get; set; }
    }

    public class ResponseOpenPreviewInSPO
    {
        /// <summary>
        /// Unlike the other replies, message has no default here, so each caller must pass one,
        /// even if it is null.
        /// </summary>
        public ResponseOpenPreviewInSPO(bool loadedSuccessfully, string previewUrl, string message)
        {
            this.LoadedSuccessfully = loadedSuccessfully;
            this.PreviewUrl = previewUrl;
            this.Message = message;
        }
        public bool LoadedSuccessfully { get; set; }
        public string PreviewUrl { get; set; }
        public string Message { get; set; }
    }

    
    public class ResponseDialog
    {
        public ResponseDialog(bool loadedSuccessfully, string message = null)
        {
            this.LoadedSuccessfully = loadedSuccessfully;
            this.Message = message;
        }
        public bool LoadedSuccessfully { get; set; }
        public string Message { get; set; }
    }

    public class ResponseGetDrives
    {
        public ResponseGetDrives(string[] availableDrives, string message = null)
        {
            this.AvailableDrives = availableDrives;
            this.Message = message;
        }
        public string[] AvailableDrives { get; set; }
        public string Message { get; set; }
    }

    public class ResponseMoveItem
    {
        public ResponseMoveItem(bool moveActioned, string message = null)
        {
            this.MoveActioned = moveActioned;
            this.Message = message;
        }
        public bool MoveActioned { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Define the key names we will use to send JSON payloads through a named pipe
    /// </summary>
    public static class JSONActionNames
    {
        /// <summary>
        /// Both ends must agree on this exact text; changing it on one side only leaves the two
        /// unable to match.
        /// </summary>
        public readonly static string Namespace = "TelmeMex.CDM.V2";
    }

    /// <summary>
    /// Using Dynamic Requests and Responses just incase the bits from _Types get changes as this
    /// gets more and more added onto. 
    /// </summary>
    public class JSONRequest : CDMRPC.Request
    {
        public JObject RequestBody { get; set; }

        /// <summary>
        /// Sent as a 32-bit integer, so the numeric values of RequestType must stay the same on
        /// both sides. Renaming a member is harmless, but reordering or renumbering members is not.
        /// </summary>
        public RequestType RequestType { get; set; }

        /// <summary>
        /// Reads in the order WriteTo writes: the base fields, the request type as Int32, then the
        /// body as a length-prefixed string.
        /// </summary>
        public override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);

            this.RequestType = (RequestType)reader.ReadInt32();
            string strBody = reader.ReadString();
            // An empty string encodes a null body. WriteTo writes string.Empty when RequestBody is
            // null, so null round-trips as null, while an empty object {} round-trips as {}.
            if (string.IsNullOrEmpty(strBody))
            {
                this.RequestBody = null;
            }
            else
            {
                // JObject.Parse throws when the text is not a JSON object, for example an array
                // such as [1,2], so a malformed body fails the read instead of yielding null.
                this.RequestBody = Newtonsoft.Json.Linq.JObject.Parse(strBody);
            }
        }
            

        public override void WriteTo(BinaryWriter writer)
        {
            // Base fields go first, matching base.ReadFrom being called first; swapping either
            // order shifts every later field.
            base.WriteTo(writer);

            writer.Write((int)this.RequestType); 
            // BinaryWriter.Write(string) rejects null, so a missing body is written as an empty
            // string, which ReadFrom turns back into null.
            writer.Write(this.RequestBody?.ToString() ?? string.Empty);
        }
    }

    /// <summary>
    /// The response side of the same framing, without a type code: base fields, then the body
    /// string.
    /// </summary>
    public class JSONResponse : CDMRPC.Response
    {
        public JObject ResponseBody { get; set; }

        public override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);

            // Same null-body rule as JSONRequest: an empty string reads as a null ResponseBody,
            // and anything else must parse as a JSON object.
            string strBody = reader.ReadString();
            if (string.IsNullOrEmpty(strBody))
            {
                this.ResponseBody = null;
            }
            else
            {
                this.ResponseBody = Newtonsoft.Json.Linq.JObject.Parse(strBody);
            }
        }

        public override void WriteTo(BinaryWriter writer)
        {
            base.WriteTo(writer);

            writer.Write(this.ResponseBody?.ToString() ?? string.Empty);
        }
    }

    #endregion
}
