/*
 * Shapes for custom drive lists: CustomListResponses and CustomListResponse mirror the JSON form,
 * while ListViewData and CustomListViewData are plain row objects with a parameterless constructor
 * and a full one. The JSON form keeps webUrl as a string where CustomListViewData keeps a Uri, so
 * mapping between them needs a Uri conversion.
 */
using System.Runtime.Serialization;

namespace FENDAVIO.Model
{
    [DataContract()]
    public class CustomListResponses
    {
        [DataMember()]
        public string username { get; set; }
        [DataMember()]
        public string version { get; set; }
        [DataMember()]
        public CustomListResponse[] CustomDrives { get; set; }
    }


    public class ListViewData
    {
        public ListViewData()
        {
                
        }
        public ListViewData(string drive, string uri, string typeFriendly, DriveType type)
        {
            Drive = drive;
            Uri = uri;
            // TypeFriendly is display text stored beside the DriveType value, and this constructor
            // does not derive one from the other.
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
        public CustomListViewData()
        {

        }
        public CustomListViewData(string drive, string site, string library, string friendlyname, System.Uri uri, string siteId, string libraryId)
        {
            Drive = drive;
            Site = site;
            Library = library;
            FriendlyName = friendlyname;
            WebUrl = uri;
            SiteId = siteId;
            LibraryId = libraryId;
        }

        public string Drive { get; set; }
        public string Site { get; set; }
        public string Library { get; set; }
        public string FriendlyName { get; set; }
        public System.Uri WebUrl { get; set; }
        public string SiteId { get; set; }
        public string LibraryId { get; set; }
    }

    [DataContract()]
    public class CustomListResponse
    {
        [DataMember()]
        public string driveLetter { get; set; }
        [DataMember()]
        public string site { get; set; }
        [DataMember()]
        public string library { get; set; }
        [DataMember()]
        public string friendlyName { get; set; }
        [DataMember()]
        public string webUrl { get; set; }
        /// <summary>
        /// Keys are the lowercase member names, so the JSON must use siteid and libraryid, not
        /// siteId or libraryId as in the view class.
        /// </summary>
        [DataMember()]
        public string siteid { get; set; }
        [DataMember()]
        public string libraryid { get; set; }
    }
}
