namespace FENDAVIO.Model
{
    /// <summary>
    /// Explicit numbers: a Partial response lies between FullFromCache and Full.
    /// </summary>
    public enum DiscoveryResponseType
    {
        FullFromCache = 0,
        Partial = 1,
        Full = 2
    }
}
