using System;

namespace wsDnfService
{
    /// <summary>
    /// Where the service lives and the settings of its App.config.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// The service's own folder; databases and lists lie beside the program.
        /// </summary>
        public static string CurrentDirectory { get; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Base URL of the account and threat-feed API (appSettings key ApiUrl).
        /// </summary>
        public static string ApiUrl => System.Configuration.ConfigurationManager.AppSettings["ApiUrl"];
    }
}
