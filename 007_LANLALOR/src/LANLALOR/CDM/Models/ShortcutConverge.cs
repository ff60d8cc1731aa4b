/*
 * Holds a shortcut discovery result and a list item with its drive item; shortcuts has no default
 * and stays null until set.
 */
using System.Collections.Generic;

namespace LANLALOR.CDM.Models
{
    public class ShortcutConvergeDiscoveryResponse
    {
        public DiscoveryResponseType ResponseType { get; set; }
        public List<SPSite> shortcuts { get; set; }
        public bool RebuildCache { get; set; }
    }
    public class ListItem
    {
        public string id { get; set; }
        public string webUrl { get; set; }
        public DriveItem driveItem { get; set; }
    }
}
