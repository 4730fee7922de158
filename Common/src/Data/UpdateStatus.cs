namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling threat list status.
    /// </summary>
    public enum UpdateStatus
    {
        /// <summary>
        /// Download started status.
        /// </summary>
        Started = 0,

        /// <summary>
        /// Download in progress status.
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// Download completed status.
        /// </summary>
        Completed = 2,

        /// <summary>
        /// Download failed status.
        /// </summary>
        Failed = 3
    }
}
