namespace FENDAVIO.Model
{
    /// <summary>
    /// Valid is 0, so an uninitialised value reads as valid.
    /// </summary>
    public enum DrivePermission
    {
        Valid,
        NoCookieAvailable,
        BlockedBrowseDirectory
    }
}
