/*
 * Holds display switches as bit flags; members are distinct powers of two, so they combine by OR.
 */
using System;

namespace LANLALOR.CDM.Models
{
    [Flags]
    public enum MasterSetting
    {
        /// <summary>
        /// No member is zero, so an unset value has no name.
        /// </summary>
        SPConverge_OnlyShowSitesWithMembership = 1,
        FullConverge_ShowOnlyTeams = 2,
        FullConverge_ShowServiceIcons = 4,
        FullConverge_NoIcons = 8,
        SPConverge_NoIcons = 16,
        TeamsConverge_NoIcons = 32,
        FullConverge_OnlyShowSitesWithMembership = 64,
        FullConverge_OnlyShowSiteWithGroups = 128,
        SPConverge_OnlyShowSiteWithGroups = 256,
        OneDrive_NoIcons = 512
    }

}
