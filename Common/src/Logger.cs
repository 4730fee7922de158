namespace Common
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes log lines to a log file beside the running program.
    /// </summary>
    public static class Logger
    {
        private static readonly object mLock = new object();

        /// <summary>
        /// Gets the path of the log file.
        /// </summary>
        public static string LogFilePath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wsdnf.log");

        /// <summary>
        /// Log an error.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Error(string message)
        {
            Write("ERROR", null, message);
        }

        /// <summary>
        /// Log an error from the named place.
        /// </summary>
        /// <param name="tag">Where the error happened.</param>
        /// <param name="message">The message.</param>
        public static void Error(string tag, string message)
        {
            Write("ERROR", tag, message);
        }

        /// <summary>
        /// Log a debug line from the named place.
        /// </summary>
        /// <param name="tag">Where the line comes from.</param>
        /// <param name="message">The message.</param>
        public static void Debug(string tag, string message)
        {
            Write("DEBUG", tag, message);
        }

        private static void Write(string level, string tag, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {(tag == null ? "" : tag + ": ")}{message}{Environment.NewLine}";
            try
            {
                lock (mLock)
                {
                    File.AppendAllText(LogFilePath, line);
                }
            }
            catch
            {
                // Logging never takes the caller down.
            }
        }
    }
}
