/*
 * Declares a WCF service contract whose single operation returns a status detail collection, a
 * data-contract enum of sync states, and a bitmask of options for folder redirection and for
 * skipping drive kinds.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace LANLALOR.CDM.Models.SyncClientDetection
{
    [ServiceContract]
    public interface IOdSyncStatusWS
    {
        [OperationContract]
        StatusDetailCollection GetStatus();
    }

    [DataContract]
    public enum ServiceStatus
    {
        Error,
        Shared,
        SharedSync,
        UpToDate,
        Syncing,
        ReadOnly,
        OnDemandOrUnknown
    }


    /// <summary>
    /// Bits run from 1 to 512 with none skipped, so all ten options together make 1023.
    /// </summary>
    [Flags]
    public enum SyncClientOverrideOptions
    {
        NoFolderRedirection = 1,
        FolderRedirectionToLocal = 2,
        DoNotMapOneDrive = 4,
        DoNotMapExternalOD = 8,
        DoNotMapSharePointStatic = 16,
        DoNotMapTeams = 32,
        DoNotMapSPGroups = 64,
        DoNotMapSPSites = 128,
        DoNotMapFullConverge = 256,
        DoNotMapShortcutConverge = 512,

    }

}
