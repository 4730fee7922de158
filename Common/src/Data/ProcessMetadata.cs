namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling the process that accessed a device.
    /// </summary>
    public class ProcessMetadata
    {
        /// <summary>
        /// Gets or sets the path of the process.
        /// </summary>
        public string Path { get; set; }
    }
}
