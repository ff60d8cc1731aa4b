/*
 * Holds two plain row models. ListViewData keeps a drive, its address as a string and a type.
 * CustomListViewData keeps a custom mapping's drive, site, library, friendly name, Uri, ids and
 * DriveMapType.
 */
using LANLALOR.CDM.Models;
using System;

namespace FENDAVIO.Model
{
    public class ListViewData
    {
        /// <summary>
        /// Leaves every string null and Type at the enum's zero value.
        /// </summary>
        public ListViewData() { }
        public ListViewData(string drive, string uri, string typeFriendly, DriveType type)
        {
            Drive = drive;
            Uri = uri;
            TypeFriendly = typeFriendly;
            Type = type;
        }

        public string Drive { get; set; }
        public string Uri { get; set; }
        public string TypeFriendly { get; set; }
        public DriveType Type { get; set; }
    }

    public class CustomListViewData
    {
        public CustomListViewData() { }
        /// <summary>
        /// Copies each argument straight into its property; nothing is checked, so nulls are stored
        /// as given.
        /// </summary>
        public CustomListViewData(string drive, string site, string library, string friendlyname, Uri uri, string siteId, string libraryId, DriveMapType driveType)
        {
            Drive = drive;
            Site = site;
            Library = library;
            FriendlyName = friendlyname;
            WebUrl = uri;
            SiteId = siteId;
            LibraryId = libraryId;
            DriveType = driveType;
        }

        public string Drive { get; set; }
        public string Site { get; set; }
        public string Library { get; set; }
        public string FriendlyName { get; set; }
        public Uri WebUrl { get; set; }
        public string SiteId { get; set; }
        public string LibraryId { get; set; }
        public DriveMapType DriveType { get; set; }


    }
}
