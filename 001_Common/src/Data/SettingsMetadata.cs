namespace Common.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// Class responsible for handling the settings, each read from its <see cref="Settings"/> key,
    /// with the account.
    /// </summary>
    public class SettingsMetadata
    {
        public bool ProtectionStatus { get; set; }

        public bool MicrophoneStatus { get; set; }

        public bool CameraStatus { get; set; }

        public bool PornographyStatus { get; set; }

        public bool PhishingStatus { get; set; }

        public bool AdsBlockStatus { get; set; }

        public bool AutoStartOnStartup { get; set; }

        public bool HideOnClose { get; set; }

        /// <summary>
        /// Gets or sets the websites the user blocks.
        /// </summary>
        public List<string> BlacklistWebsites { get; set; }

        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        public AccountMetadata Account { get; set; }
    }
}
