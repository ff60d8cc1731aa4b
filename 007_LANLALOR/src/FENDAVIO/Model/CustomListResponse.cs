/*
 * Describes one custom drive mapping as a data contract whose property names become the JSON keys,
 * so renaming a property changes the format.
 */
using LANLALOR.CDM.Models;
using System.Runtime.Serialization;

namespace FENDAVIO.Model
{
    [DataContract]
    public class CustomListResponse
    {
        [DataMember]
        public string driveLetter { get; set; }
        [DataMember]
        public string site { get; set; }
        [DataMember]
        public string library { get; set; }
        [DataMember]
        public string friendlyName { get; set; }
        [DataMember]
        public string webUrl { get; set; }
        [DataMember]
        public string siteid { get; set; }
        [DataMember]
        public string libraryid { get; set; }
        /// <summary>
        /// Stored as a plain int, unlike the enum-typed DriveType in other models, so values must
        /// be cast when moving between them.
        /// </summary>
        [DataMember]
        public int DriveType { get; set; }
    }
}
