namespace Logger
{
    /// <summary>
    /// Logger Source
    /// </summary>
    public enum LogSource
    {
        /// <summary>
        /// Logger Source for LANLALOR CloudDriveMapper
        /// </summary>
        CloudDriveMapper
    }
}
