namespace Common.Data
{
    /// <summary>
    /// Setting key class for handling local setting keys.
    /// </summary>
    public enum Settings
    {
        /// <summary>
        /// Ads blocker key name.
        /// </summary>
        ads_blocker,

        /// <summary>
        ///  Protection status.
        /// </summary>
        protection_status,

        /// <summary>
        ///  Microphone status.
        /// </summary>
        microphone_status,

        /// <summary>
        /// Camera status.
        /// </summary>
        camera_status,

        /// <summary>
        /// Pornography status.
        /// </summary>
        pornography_status,

        /// <summary>
        /// Phishing status.
        /// </summary>
        phishing_status,

        /// <summary>
        /// Auto start at startup key.
        /// </summary>
        auto_start_at_startup,

        /// <summary>
        /// Hide on close key.
        /// </summary>
        hide_on_close,

        /// <summary>
        /// Blacklist websites.
        /// </summary>
        blacklist_websites,

        /// <summary>
        /// Account status.
        /// </summary>
        account_status,

        /// <summary>
        /// Jwt state.
        /// </summary>
        jwt_state
    }
}
