/*
 * Static store for the endpoints of the chosen cloud, filled by
 * AzureEnvironments.GetAzureADLoginEndPoint; its Uri and string values stay null until a call sets
 * them.
 */
using Microsoft.Identity.Client;
using System;

namespace FENDAVIO.Model
{
    public class AzureEndpoints
    {
        public static AzureEnvironment azureEnvironment { get; set; }
        public static Uri MsLoginEndpoint { get; set; }
        public static Uri SharePointDefaultEndpoint { get; set; }
        public static Uri SharePointEndpoint { get; set; }
        public static Uri OneDriveEndpoint { get; set; }
        public static Uri GraphEndpoint { get; set; }
        public static string SharePointClientId { get; set; }
    }
}
