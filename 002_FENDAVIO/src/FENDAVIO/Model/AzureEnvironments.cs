/*
 * Maps an environment value onto the static AzureEndpoints properties and the cloud instance used
 * for sign-in. Each case writes the login, SharePoint, OneDrive and client id values and sets
 * GeneralSettings.AzureApp.AzureCloudInstance, so GeneralSettings.AzureApp must already be
 * assigned or the call throws a NullReferenceException. The results live in shared static state,
 * so anything that reads AzureEndpoints sees the last environment applied.
 */
using Microsoft.Identity.Client;
using System;

namespace FENDAVIO.Model
{
    public class AzureEnvironments
    {
        /// <summary>
        /// A value with no matching case passes through the switch and leaves every endpoint and
        /// the cloud instance unchanged.
        /// </summary>
        public static void GetAzureADLoginEndPoint(AzureEnvironment environment)
        {
            switch (environment)
            {
                case AzureEnvironment.Production:
                    {
                        AzureEndpoints.azureEnvironment = environment;
                        AzureEndpoints.MsLoginEndpoint = new Uri("https://login.microsoftonline.com");
                        AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://sharepoint.com");
                        // The default and working SharePoint endpoints are set to the same value
                        // in every case, so they start out equal.
                        AzureEndpoints.SharePointEndpoint = new Uri("https://sharepoint.com");
                        // The OneDrive host is the SharePoint host with an added x-my. label; for
                        // example, sharepoint.de becomes x-my.sharepoint.de.
                        AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.sharepoint.com");
                        AzureEndpoints.GraphEndpoint = new Uri("https://graph.microsoft.com");
                        // Every case assigns this same client id string.
                        AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                        GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzurePublic;
                    }
                    break;
                case AzureEnvironment.Germany:
                    {
                        AzureEndpoints.azureEnvironment = environment;
                        AzureEndpoints.MsLoginEndpoint = new Uri("https://login.microsoftonline.de");
                        AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://sharepoint.de");
                        AzureEndpoints.SharePointEndpoint = new Uri("https://sharepoint.de");
                        AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.sharepoint.de");
                        AzureEndpoints.GraphEndpoint = new Uri("https://graph.microsoft.de");
                        AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                        // Germany, China and US Government each pair their hosts with the matching
                        // AzureCloudInstance.
                        GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzureGermany;
                    }
                    break;
                case AzureEnvironment.China:
                    {
                        AzureEndpoints.azureEnvironment = environment;
                        AzureEndpoints.MsLoginEndpoint = new Uri("https://login.chinacloudapi.cn");
                        AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://sharepoint.cn");
                        AzureEndpoints.SharePointEndpoint = new Uri("https://sharepoint.cn");
                        AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.sharepoint.cn");
                        AzureEndpoints.GraphEndpoint = new Uri("https://microsoftgraph.chinacloudapi.cn");
                        AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                        GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzureChina;
                    }
                    break;
                case AzureEnvironment.USGovernment:
                    {
                        AzureEndpoints.azureEnvironment = environment;
                        AzureEndpoints.MsLoginEndpoint = new Uri("https://login.microsoftonline.us");
                        AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://sharepoint.us");
                        AzureEndpoints.SharePointEndpoint = new Uri("https://sharepoint.us");
                        AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.sharepoint.us");
                        AzureEndpoints.GraphEndpoint = new Uri("https://graph.microsoft.us");
                        AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                        GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzureUsGovernment;
                    }
                    break;
                // The PPE case sets no GraphEndpoint, so that property keeps whatever it held
                // before this call, or null if nothing has set it.
                case AzureEnvironment.PPE:
                    {
                        AzureEndpoints.azureEnvironment = environment;
                        AzureEndpoints.MsLoginEndpoint = new Uri("https://login.spoppe.com");
                        AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://spoppe.com");
                        AzureEndpoints.SharePointEndpoint = new Uri("https://spoppe.com");
                        AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.spoppe.com");
                        AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                        // PPE signs in against the public cloud instance, the same one Production
                        // uses.
                        GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzurePublic;
                    }
                    break;

            }

        }
    }
}
