namespace FENDAVIO.Model
{
    /// <summary>
    /// Delayed is the default (0) for a new MappingDataGeneric.
    /// </summary>
    public enum DriveStatus
    {
        Delayed,
        Sanitised,
        Blocked
    }
}
