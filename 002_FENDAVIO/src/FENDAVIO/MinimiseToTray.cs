namespace FENDAVIO
{
    /// <summary>
    /// Imported by the sign-in window; it uses no member of it.
    /// </summary>
    public static class MinimiseToTray
    {
    }
}
