namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling the progress of a threat update.
    /// </summary>
    public class ThreatUpdateEventChangedArgs
    {
        /// <summary>
        /// Gets or sets the progress in percent.
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// Gets or sets the update status.
        /// </summary>
        public UpdateStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the error text of a failed update.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Return failed update arguments.
        /// </summary>
        /// <param name="error">The error text.</param>
        /// <returns>Update arguments.</returns>
        public static ThreatUpdateEventChangedArgs Failed(string error)
        {
            return new ThreatUpdateEventChangedArgs { Status = UpdateStatus.Failed, Error = error };
        }

        /// <summary>
        /// Return completed update arguments.
        /// </summary>
        /// <returns>Update arguments.</returns>
        public static ThreatUpdateEventChangedArgs Completed()
        {
            return new ThreatUpdateEventChangedArgs { Progress = 100, Status = UpdateStatus.Completed };
        }
    }
}
