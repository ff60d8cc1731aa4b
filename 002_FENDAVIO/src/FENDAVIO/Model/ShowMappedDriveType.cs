namespace FENDAVIO.Model
{
    /// <summary>
    /// All is 0 and is the default filter.
    /// </summary>
    public enum ShowMappedDriveType
    {
        All,
        OnlyWithAccess,
        OnlyWithBlocked,
        Orphaned
    }


}
