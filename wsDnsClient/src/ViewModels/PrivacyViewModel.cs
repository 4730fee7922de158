/*
 * Presents five on/off privacy filters (phishing, pornography, camera, microphone and ad blocking)
 * and a button that opens the website blacklist editor. Each toggle command writes the property's
 * current value to the settings service and replaces the property with the value the service
 * returns. RefreshSettings pulls all five flags and the account data back from the service, and it
 * runs again whenever the account service reports a completed action. Every command is enabled
 * only while the account has a valid subscription and is not deactivated.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Common.Data;
using wsDnsClient.Channel;
using wsDnsClient.Services;
using wsDnsClient.Views;

namespace wsDnsClient.ViewModels
{
    public class PrivacyViewModel : BaseViewModel
    {
        #region Services
        private readonly ISettingsService mSettingsService;
        private readonly IAccountService mAccountService;
        private readonly IMicrophoneServiceHelper mMicrophoneServiceHelper;
        #endregion

        #region Constructor
        /// <summary>
        /// One shared instance, injected once, becomes the DataContext of every blacklist window
        /// this view model opens, so its list and flags persist between openings.
        /// </summary>
        private ManageWebsitesViewModel mManageWebsitesViewModel;
        public PrivacyViewModel(ISettingsService settingsService, WSDnfClientCallback callback, IAccountService accountService, IMicrophoneServiceHelper microphoneServiceHelper, ManageWebsitesViewModel manageWebsitesViewModel) : base(callback)
        {
            ManageWebsiteCommand = new CustomCommand(ManageWebsiteCommandExecute, ManageWebsiteCommandCanExecute);
            PhishingCommand = new CustomCommand(PhishingCommandExecute, PhishingCommandCanExecute);
            PornWebsiteCommand = new CustomCommand(PornWebsiteCommandExecute, PornWebsiteCommandCanExecute);
            CameraAccessCommand = new CustomCommand(CameraAccessCommandExecute, CameraAccessCommandCanExecute);
            MicAccessCommand = new CustomCommand(MicAccessCommandExecute, MicAccessCommandCanExecute);
            AdsBlockCommand = new CustomCommand(AdsBlockCommandExecute, AdsBlockCommandCanExecute);
            mSettingsService = settingsService;
            mAccountService = accountService;
            mMicrophoneServiceHelper = microphoneServiceHelper;
            // Each completed account action re-reads the settings, so the toggles follow the
            // latest stored values and account data.
            mAccountService.NotifyOnActionCompleted += AccountService_AccountUpdated;
            mManageWebsitesViewModel = manageWebsitesViewModel;
        }
        #endregion

        #region Properties
        private bool mPhishingStatus;
        public bool PhishingStatus
        {
            get
            {
                return mPhishingStatus;
            }
            set
            {
                mPhishingStatus = value;
                RaisePropertyChanged(nameof(PhishingStatus));
            }
        }
        private bool mPornographyStatus;
        public bool PornographyStatus
        {
            get
            {
                return mPornographyStatus;
            }
            set
            {
                mPornographyStatus = value;
                RaisePropertyChanged(nameof(PornographyStatus));
            }
        }
        private bool mCameraStatus;
        public bool CameraStatus
        {
            get
            {
                return mCameraStatus;
            }
            set
            {
                mCameraStatus = value;
                RaisePropertyChanged(nameof(CameraStatus));
            }
        }
        private bool mMicrophoneStatus;
        public bool MicrophoneStatus
        {
            get
            {
                return mMicrophoneStatus;
            }
            set
            {
                mMicrophoneStatus = value;
                RaisePropertyChanged(nameof(MicrophoneStatus));
            }
        }
        private bool mAdsBlockStatus;
        public bool AdsBlockStatus
        {
            get
            {
                return mAdsBlockStatus;
            }
            set
            {
                mAdsBlockStatus = value;
                RaisePropertyChanged(nameof(AdsBlockStatus));
            }
        }
        public SettingsMetadata mSettings;
        #endregion

        #region Commands
        public ICommand ManageWebsiteCommand { get; }
        public ICommand PhishingCommand { get; }
        public ICommand PornWebsiteCommand { get; }
        public ICommand CameraAccessCommand { get; }
        public ICommand MicAccessCommand { get; }
        public ICommand AdsBlockCommand { get; }
        #endregion

        #region Events
        /// <summary>
        /// Raised by the account service after an action completes; the event arguments are not
        /// used.
        /// </summary>
        private void AccountService_AccountUpdated(object sender, EventArgs e)
        {
            RefreshSettings();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the settings once and copies each flag, then the account, into properties; a null
        /// result changes nothing. Any exception is swallowed, so properties set before the failing
        /// step keep their new values and later ones keep the old.
        /// </summary>
        public override void RefreshSettings()
        {
            try
            {
                var settings = mSettingsService.GetSettings();
                if (settings != null)
                {
                    PhishingStatus = settings.PhishingStatus;
                    PornographyStatus = settings.PornographyStatus;
                    CameraStatus = settings.CameraStatus;
                    MicrophoneStatus = settings.MicrophoneStatus;
                    AdsBlockStatus = settings.AdsBlockStatus;
                    UpdateAccountProperties(settings.Account);
                }
            }
            catch
            {
                // no-op
            }
        }
        /// <summary>
        /// The same check guards all six commands here: HasValidSubscription must be true and
        /// HasAccountDeactivated false.
        /// </summary>
        private bool AdsBlockCommandCanExecute()
        {
            return HasValidSubscription && !HasAccountDeactivated;
        }

        private void AdsBlockCommandExecute(object obj)
        {
            // AdsBlockStatus already holds the value to store. The property is then overwritten
            // with SetSettings' boolean result, so the displayed state is whatever the service
            // returns.
            AdsBlockStatus = mSettingsService.SetSettings(Settings.ads_blocker.ToString(), AdsBlockStatus);
        }
        private bool MicAccessCommandCanExecute()
        {
            return HasValidSubscription && !HasAccountDeactivated;
        }
        private void MicAccessCommandExecute(object args)
        {
            // Stores the setting first, then calls the microphone helper, so the helper runs only
            // after SetSettings has returned.
            MicrophoneStatus = mSettingsService.SetSettings(Settings.microphone_status.ToString(), MicrophoneStatus);
            mMicrophoneServiceHelper.ChangeMicrophoneState();
        }
        private bool CameraAccessCommandCanExecute()
        {
            return HasValidSubscription && !HasAccountDeactivated;
        }
        private void CameraAccessCommandExecute(object args)
        {
            // Same store-and-overwrite pattern as the ads-block toggle, keyed by camera_status.
            CameraStatus = mSettingsService.SetSettings(Settings.camera_status.ToString(), CameraStatus);
        }
        private bool PornWebsiteCommandCanExecute()
        {
            return HasValidSubscription && !HasAccountDeactivated;
        }
        private void PornWebsiteCommandExecute(object args)
        {
            // Keyed by pornography_status; the returned value replaces PornographyStatus.
            PornographyStatus = mSettingsService.SetSettings(Settings.pornography_status.ToString(), PornographyStatus);
        }
        private bool PhishingCommandCanExecute()
        {
            return HasValidSubscription && !HasAccountDeactivated;
        }
        private void PhishingCommandExecute(object args)
        {
            // Keyed by phishing_status; the returned value replaces PhishingStatus.
            PhishingStatus = mSettingsService.SetSettings(Settings.phishing_status.ToString(), PhishingStatus);
        }

        private bool ManageWebsiteCommandCanExecute()
        {
            return HasValidSubscription && !HasAccountDeactivated;
        }

        private void ManageWebsiteCommandExecute(object args)
        {
            // The window is owned by the application's main window and uses the shared blacklist
            // view model as its data context. ShowDialog blocks here until the window closes.
            ManageWebsitesWindow manageWebsiteWindow = new ManageWebsitesWindow()
            {
                Owner = Application.Current.MainWindow,
                DataContext = mManageWebsitesViewModel,
            };
            manageWebsiteWindow.ShowDialog();
        }
        #endregion
    }
}
