using System;
using System.Collections.Generic;
using System.Globalization;
using Common.Data;
using Newtonsoft.Json;

namespace wsDnfService.Services
{
    /// <summary>
    /// Settings kept in the settings table as text, keyed by name: the <see cref="Settings"/> names
    /// and the keys the code reads by string. An absent value reads as false, zero or empty.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private readonly IWSDatabaseService mWSDatabaseService;

        public SettingsService(IWSDatabaseService wsDatabaseService)
        {
            mWSDatabaseService = wsDatabaseService;
        }

        public SettingsMetadata Current => GetSettings();

        /// <summary>
        /// Strings are kept as they come (the blacklist comes as a JSON string array); other values
        /// as invariant text.
        /// </summary>
        public void SetSetting(string name, object value)
        {
            var text = value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            mWSDatabaseService.InsertRow("settings", new List<object> { name, text });
        }

        public SettingsMetadata GetSettings()
        {
            var account = GetSettingString(Settings.account_status.ToString());
            return new SettingsMetadata
            {
                ProtectionStatus = GetSettingBool(Settings.protection_status.ToString()),
                MicrophoneStatus = GetSettingBool(Settings.microphone_status.ToString()),
                CameraStatus = GetSettingBool(Settings.camera_status.ToString()),
                PornographyStatus = GetSettingBool(Settings.pornography_status.ToString()),
                PhishingStatus = GetSettingBool(Settings.phishing_status.ToString()),
                AdsBlockStatus = GetSettingBool(Settings.ads_blocker.ToString()),
                AutoStartOnStartup = GetSettingBool(Settings.auto_start_at_startup.ToString()),
                HideOnClose = GetSettingBool(Settings.hide_on_close.ToString()),
                BlacklistWebsites = GetSettingStringArray(Settings.blacklist_websites.ToString()),
                Account = string.IsNullOrEmpty(account) ? null : JsonConvert.DeserializeObject<AccountMetadata>(account)
            };
        }

        public bool GetSettingBool(string name)
        {
            return TryGetSettingBool(name) ?? false;
        }

        public bool? TryGetSettingBool(string name)
        {
            return bool.TryParse(GetSettingString(name), out var value) ? value : (bool?)null;
        }

        public DateTime GetSettingDateTime(string name)
        {
            return DateTime.TryParse(GetSettingString(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value) ? value : DateTime.MinValue;
        }

        public int GetSettingInt32(string name)
        {
            return int.TryParse(GetSettingString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public long GetSettingInt64(string name)
        {
            return long.TryParse(GetSettingString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public string GetSettingString(string name)
        {
            var row = mWSDatabaseService.GetRowWhere("settings", new List<string> { "value" }, "key", name);
            return row.Count > 0 ? row[0] : null;
        }

        /// <summary>
        /// The value read as a JSON string array; empty when absent or not an array.
        /// </summary>
        public List<string> GetSettingStringArray(string key)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<string>>(GetSettingString(key) ?? "[]") ?? new List<string>();
            }
            catch (JsonException)
            {
                return new List<string>();
            }
        }
    }
}
