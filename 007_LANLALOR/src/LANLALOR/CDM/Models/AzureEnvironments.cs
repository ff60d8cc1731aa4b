/*
 * Points the process-wide endpoint settings at one Azure cloud. A call to GetAzureADLoginEndPoint
 * overwrites the static AzureEndpoints properties and the cloud instance on
 * GeneralSettings.AzureApp. Later code that builds login, SharePoint, OneDrive or Graph addresses
 * reads whichever cloud was chosen last. Nothing is returned, and the choice lives only in that
 * shared static state.
 */
using Microsoft.Identity.Client;
using System;

namespace LANLALOR.CDM.Models
{
    public class AzureEnvironments
    {
        /// <summary>
        /// Picks endpoints by enum case. GeneralSettings.AzureApp must already hold an instance,
        /// because each branch writes its AzureCloudInstance last. If it is null, the call throws
        /// after that branch has already replaced the AzureEndpoints values.
        /// </summary>
        public static void GetAzureADLoginEndPoint(AzureEnvironment environment)
        {
            // An enum value with no case matches nothing and leaves every endpoint as it was
            // before the call.
            switch (environment)
            {
                // Each branch sets SharePointDefaultEndpoint and SharePointEndpoint to the same
                // address, and assigns the same client id string in every branch.
                case AzureEnvironment.Production:
                    // azureEnvironment records which case ran, so the active cloud can be read
                    // back without comparing URIs.
                    AzureEndpoints.azureEnvironment = environment;
                    AzureEndpoints.MsLoginEndpoint = new Uri("https://login.microsoftonline.com");
                    AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://sharepoint.com");
                    AzureEndpoints.SharePointEndpoint = new Uri("https://sharepoint.com");
                    AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.sharepoint.com");
                    AzureEndpoints.GraphEndpoint = new Uri("https://graph.microsoft.com");
                    AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                    GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzurePublic;
                    break;
                case AzureEnvironment.Germany:
                    AzureEndpoints.azureEnvironment = environment;
                    AzureEndpoints.MsLoginEndpoint = new Uri("https://login.microsoftonline.de");
                    AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://sharepoint.de");
                    AzureEndpoints.SharePointEndpoint = new Uri("https://sharepoint.de");
                    AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.sharepoint.de");
                    AzureEndpoints.GraphEndpoint = new Uri("https://graph.microsoft.de");
                    AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                    GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzureGermany;
                    break;
                case AzureEnvironment.China:
                    AzureEndpoints.azureEnvironment = environment;
                    AzureEndpoints.MsLoginEndpoint = new Uri("https://login.chinacloudapi.cn");
                    AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://sharepoint.cn");
                    AzureEndpoints.SharePointEndpoint = new Uri("https://sharepoint.cn");
                    AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.sharepoint.cn");
                    AzureEndpoints.GraphEndpoint = new Uri("https://microsoftgraph.chinacloudapi.cn");
                    AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                    GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzureChina;
                    break;
                case AzureEnvironment.USGovernment:
                    AzureEndpoints.azureEnvironment = environment;
                    AzureEndpoints.MsLoginEndpoint = new Uri("https://login.microsoftonline.us");
                    AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://sharepoint.us");
                    AzureEndpoints.SharePointEndpoint = new Uri("https://sharepoint.us");
                    AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.sharepoint.us");
                    AzureEndpoints.GraphEndpoint = new Uri("https://graph.microsoft.us");
                    AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                    GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzureUsGovernment;
                    break;
                // This branch assigns no GraphEndpoint, so that property keeps whatever an earlier
                // call set, or null if none did. It also uses the public cloud instance.
                case AzureEnvironment.PPE:
                    AzureEndpoints.azureEnvironment = environment;
                    AzureEndpoints.MsLoginEndpoint = new Uri("https://login.spoppe.com");
                    AzureEndpoints.SharePointDefaultEndpoint = new Uri("https://spoppe.com");
                    AzureEndpoints.SharePointEndpoint = new Uri("https://spoppe.com");
                    AzureEndpoints.OneDriveEndpoint = new Uri("https://x-my.spoppe.com");
                    AzureEndpoints.SharePointClientId = "00000003-0000-0ff1-ce00-000000000000";
                    GeneralSettings.AzureApp.AzureCloudInstance = AzureCloudInstance.AzurePublic;
                    break;
            }
        }

    }
}
