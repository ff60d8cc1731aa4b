namespace FENDAVIO.Model {
    using System;


    /// <summary>
    /// Used for the Combo Data Items
    /// </summary>
    public class ComboData {
        /// <summary>
        /// Id is the key and Value is the text shown; url and Type carry the target of the chosen
        /// item.
        /// </summary>
        public string Id { get; set; }
        public string Value { get; set; }
        public Uri url { get; set; }
        public DriveType Type { get; set; }
    }
}
