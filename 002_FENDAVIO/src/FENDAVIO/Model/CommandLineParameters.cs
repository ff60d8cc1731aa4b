/*
 * Static holder for command-line input values, mostly kept as raw strings, with
 * CredentialCacheOverride as a bool and the cloud choice as an AzureEnvironment.
 */
using Microsoft.Identity.Client;

namespace FENDAVIO.Model
{
    public static class CommandLineParameters
    {
        //Values of the command line input
        public static string EmailAddress { get; set; }
        public static string ADAttribute { get; set; }
        public static string ClassificationID { get; set; }
        public static string LicenceCode { get; set; }
        public static string Verbose { get; set; }
        public static bool CredentialCacheOverride { get; set; }
        public static string DomainOverride { get; set; }
        public static string Map { get; set; }
        public static AzureEnvironment AzureEnvironment { get; set; }
    }
}
