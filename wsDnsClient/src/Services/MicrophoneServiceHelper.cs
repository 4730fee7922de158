/*
 * Brings the microphone service in line with the current settings. It reads them once per call and
 * starts the microphone only when both protection and the microphone option are on, stopping it in
 * every other case.
 */
namespace wsDnsClient.Services
{
    public class MicrophoneServiceHelper : IMicrophoneServiceHelper
    {
        private readonly ISettingsService mSettingsService;
        private readonly IMicrophoneService mMicrophoneService;

        public MicrophoneServiceHelper(ISettingsService settingsService, IMicrophoneService microphoneService)
        {
            mSettingsService = settingsService;
            mMicrophoneService = microphoneService;
        }

        public void ChangeMicrophoneState()
        {
            var settings = mSettingsService.GetSettings();
            // Without settings nothing is changed, and the microphone keeps whatever state it
            // already had.
            if (settings == null)
            {
                return;
            }

            if (settings.ProtectionStatus && settings.MicrophoneStatus)
            {
                mMicrophoneService.Start();
            }
            else
            {
                mMicrophoneService.Stop();
            }
        }
    }
}
