/*
 * Enums for filtering mapped drives by access, naming how a drive was mapped, and showing or
 * hiding items.
 */
namespace FENDAVIO.Model
{
    public enum ShowMappedDriveType
    {
        All,
        OnlyWithAccess,
        OnlyWithBlocked,
        Orphaned
    }

    public enum DriveMapType
    {
        None,
        Converged,
        Mannual,
        Selection,
        OneDrive,
        Shortcuts
    }

    public enum ItemDisplay
    {
        Show,
        Hide
    }
}
