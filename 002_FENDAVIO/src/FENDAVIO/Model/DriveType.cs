namespace FENDAVIO.Model
{
    /// <summary>
    /// MyOneDrive is 0, so an unset driveType reads as MyOneDrive.
    /// </summary>
    public enum DriveType
    {
         MyOneDrive
        ,ExternalOneDrive
        ,SharePointStatic
        ,SharePointSiteConverge
        ,SharePointFullConverge
        ,SharePointGroupConverge
        ,MSTeamConverge
        ,GenericConverge
        ,GenericNetwork
    }
}
