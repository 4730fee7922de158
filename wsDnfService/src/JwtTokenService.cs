/*
 * Stores the JWT state as JSON under the jwt_state setting and reads it back, treating a missing
 * or empty setting as no token.
 */
using System;
using Common.Data;
using Newtonsoft.Json;
using wsDnfService.Services;

namespace wsDnfService
{
    /// <summary>
    /// The token state, kept as JSON under the jwt_state setting.
    /// </summary>
    public class JwtTokenService : IJwtTokenService
    {
        private readonly ISettingsService mSettingsService;

        public JwtTokenService(ISettingsService settingsService)
        {
            mSettingsService = settingsService;
        }

        public JwtTokenMetadata GetState()
        {
            var state = mSettingsService.GetSettingString(Settings.jwt_state.ToString());
            return string.IsNullOrEmpty(state) ? null : JsonConvert.DeserializeObject<JwtTokenMetadata>(state);
        }

        /// <summary>
        /// No token counts as expired.
        /// </summary>
        public bool IsExpired()
        {
            var state = GetState();
            // Compared in Unix seconds and inclusive: with ExpiresAt 100, a token checked at
            // second 100 is already expired.
            return state == null || state.ExpiresAt <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public void SetState(JwtTokenMetadata metadata)
        {
            // A null metadata serializes to "null", which GetState then deserializes back to null.
            mSettingsService.SetSetting(Settings.jwt_state.ToString(), JsonConvert.SerializeObject(metadata));
        }
    }
}
