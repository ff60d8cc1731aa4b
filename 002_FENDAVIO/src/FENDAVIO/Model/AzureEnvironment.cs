namespace FENDAVIO.Model
{
    /// <summary>
    /// Explicit values, so persisted numbers keep their meaning if members are reordered.
    /// </summary>
    public enum AzureEnvironment
    {
        Production = 0,
        PPE = 1,
        China = 2,
        Germany = 3,
        USGovernment = 4,
    }


}
