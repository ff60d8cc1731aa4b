namespace FENDAVIO.Model
{
    /// <summary>
    /// Unset (0) matches the property defaults set in UserDetails.
    /// </summary>
    public enum UserLogStatuses
    {
        Unset = 0,
        Enabled = 1,
        Disabed = 2
    }
}
