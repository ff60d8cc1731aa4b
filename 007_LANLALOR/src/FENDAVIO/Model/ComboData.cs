/*
 * Holds one selectable entry: an Id, a display Value, a Uri and a DriveType.
 */
using LANLALOR.CDM.Models;
using System;

namespace FENDAVIO.Model
{
    public class ComboData
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public Uri url { get; set; }
        public DriveType Type { get; set; }
    }
}
