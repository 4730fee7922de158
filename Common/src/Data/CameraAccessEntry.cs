namespace Common.Data
{
    using System;

    /// <summary>
    /// Class responsible for handling one saved camera access.
    /// </summary>
    public class CameraAccessEntry
    {
        /// <summary>
        /// Gets or sets the process name.
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// Gets or sets the process path.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the time of the access.
        /// </summary>
        public DateTime AccessTime { get; set; }
    }
}
