/*
 * Reads all settings as one SettingsMetadata and writes one named value at a time, returning bool.
 */
using Common.Data;

namespace wsDnsClient.Services
{
    public interface ISettingsService
    {
        bool SetSettings(string name, bool value);

        bool SetSettings(string name, object value);

        SettingsMetadata GetSettings();
    }
}
