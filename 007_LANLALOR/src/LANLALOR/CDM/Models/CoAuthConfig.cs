/*
 * Holds a list of drive-letter-to-URL pairs.
 */
using System.Collections.Generic;

namespace LANLALOR.CDM.Models
{
    public class CoAuthConfig
    {
        public List<CoAuthItem> MappingItems { get; set; }

        /// <summary>
        /// Starts with an empty list, so items can be added without a null check unless
        /// MappingItems is later reassigned.
        /// </summary>
        public CoAuthConfig()
        {
            MappingItems = new List<CoAuthItem>();
        }
    }

    public class CoAuthItem
    {
        public char DriveLetter { get; set; }
        public string RemoteUrl { get; set; }

        /// <summary>
        /// Stores the pair as given; neither the letter nor the URL is checked.
        /// </summary>
        public CoAuthItem(char driveLetter, string remoteUrl)
        {
            DriveLetter = driveLetter;
            RemoteUrl = remoteUrl;
        }
    }
}
