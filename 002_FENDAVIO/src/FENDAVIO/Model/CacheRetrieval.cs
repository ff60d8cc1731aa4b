namespace FENDAVIO.Model
{
    /// <summary>
    /// Ways of reading with or without a cache; Initial is 0 and is the default value.
    /// </summary>
    public enum CacheRetrieval
    {
        Initial,
        CacheOnly,
        WithoutCache,
        Quickest
    }
}
