namespace Common.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// Class responsible for handling the settings, each read from its <see cref="Settings"/> key,
    /// with the account.
    /// </summary>
    public class SettingsMetadata
    {
        /// <summary>
        /// Gets or sets a value indicating whether protection is on (protection_status).
        /// </summary>
        public bool ProtectionStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether microphone protection is on (microphone_status).
        /// </summary>
        public bool MicrophoneStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether camera protection is on (camera_status).
        /// </summary>
        public bool CameraStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether porn websites are blocked (pornography_status).
        /// </summary>
        public bool PornographyStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether phishing websites are blocked (phishing_status).
        /// </summary>
        public bool PhishingStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ads are blocked (ads_blocker).
        /// </summary>
        public bool AdsBlockStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the client starts with Windows (auto_start_at_startup).
        /// </summary>
        public bool AutoStartOnStartup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether closing hides the client to the tray (hide_on_close).
        /// </summary>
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
