/*
 * Drives the main protection screen: a switch that starts or stops protection through the server
 * proxy, request counters, a status text and a count of enabled filters. Counters arrive two ways:
 * the callback's StatisticsDataReceived event pushes them and RefreshRequestsCount pulls them, and
 * both write the same two properties. RefreshSettings reloads the protection state, account data,
 * counters and filter count, and it runs again whenever the account service reports a completed
 * action. The toggle command treats ProtectionStatus as the requested state and restores the
 * opposite value when the request fails.
 */
using System;
using System.Windows.Input;
using Common.Contract;
using Common.Data;
using wsDnsClient.Channel;
using wsDnsClient.Services;
using wsDnsClient.UI;

namespace wsDnsClient.ViewModels
{
    public class ProtectionViewModel : BaseViewModel
    {
        #region Constructor
        public ProtectionViewModel(IWSDnfServer wsDnfServerProxy, IAccountService accountService, ISettingsService settingsService, IMicrophoneServiceHelper microphoneServiceHelper, WSDnfClientCallback callback) : base(callback)
        {

            mWSDnfServerProxy = wsDnfServerProxy;
            mAccountService = accountService;
            mSettingsService = settingsService;
            mMicrophoneServiceHelper = microphoneServiceHelper;

            //Initialize Commands
            ProtectionCommand = new CustomCommand(ProtectionCommandExecute, ProtectionCommandCanExecute);
            RefreshCommand = new CustomCommand(RefreshCommandExecute, RefreshCommandCanExecute);

            //Wire-up events
            mAccountService.NotifyOnActionCompleted += AccountService_AccountUpdated;
            callback.StatisticsDataReceived += Callback_StatisticsDataReceived;
        }

        /// <summary>
        /// Each pushed snapshot overwrites both counters with its values.
        /// </summary>
        private void Callback_StatisticsDataReceived(object sender, StatisticsMetadata e)
        {
            BlockedRequestsCount = e.BlockedRequestsCount;
            TotalRequestsCount = e.TotalRequestsCount;
        }

        /// <summary>
        /// Any completed account action triggers a full RefreshSettings.
        /// </summary>
        private void AccountService_AccountUpdated(object sender, EventArgs e)
        {
            RefreshSettings();
        }

        #endregion

        #region Commands

        public ICommand ProtectionCommand { get; }
        public ICommand RefreshCommand { get; }

        #endregion

        #region Properties

        #region Services
        private readonly IWSDnfServer mWSDnfServerProxy;
        private readonly IAccountService mAccountService;
        private readonly ISettingsService mSettingsService;
        private readonly IMicrophoneServiceHelper mMicrophoneServiceHelper;
        #endregion

        private bool mProtectionStatus;
        public bool ProtectionStatus
        {
            get => mProtectionStatus; set
            {
                mProtectionStatus = value;
                RaisePropertyChanged(nameof(ProtectionStatus));
            }
        }
        private string mShieldStatus;
        public string ShieldStatus
        {
            get => mShieldStatus; set
            {
                mShieldStatus = value;
                RaisePropertyChanged(nameof(ShieldStatus));
            }
        }
        /// <summary>
        /// Gets or sets the number of filters applied to the various categories in the UI.
        /// </summary>
        private int mFiltersAppliedCount;
        /// <summary>
        /// Gets or sets the number of filters applied to the various categories in the UI.
        /// </summary>
        public int FiltersAppliedCount
        {
            get => mFiltersAppliedCount;
            set
            {
                mFiltersAppliedCount = value;
                RaisePropertyChanged(nameof(FiltersAppliedCount));
            }
        }
        private ulong mBlockedRequestsCount;
        public ulong BlockedRequestsCount
        {
            get => mBlockedRequestsCount;
            set
            {
                mBlockedRequestsCount = value;
                RaisePropertyChanged(nameof(BlockedRequestsCount));
            }
        }
        private ulong mTotalRequestsCount;
        public ulong TotalRequestsCount
        {
            get => mTotalRequestsCount;
            set
            {
                mTotalRequestsCount = value;
                RaisePropertyChanged(nameof(TotalRequestsCount));
            }
        }

        #endregion

        #region  Methods
        public override void RefreshSettings()
        {
            SettingsMetadata settings = null;
            try
            {
                // Reset before anything can fail, so when GetSettings throws, the count stays 0
                // rather than keeping a previous total.
                FiltersAppliedCount = 0;
                settings = mSettingsService.GetSettings();
                if (settings != null)
                {
                    UpdateAccountProperties(settings.Account);
                    ProtectionStatus = settings.ProtectionStatus;
                    // Raising change notifications for the command properties makes bindings
                    // re-read them after the account data has changed.
                    RaisePropertyChanged(nameof(ProtectionCommand));
                    RaisePropertyChanged(nameof(RefreshCommand));
                }
                // Called even when settings is null. A failure here is swallowed, but the finally
                // block still updates the status text and the filter count.
                RefreshRequestsCount();
            }
            catch
            {
                // no-op
            }
            finally
            {
                // Runs on every outcome, so the status text always matches whatever
                // ProtectionStatus holds at the end.
                SetShieldStatus();
                // Counts the enabled filters out of five. For example, phishing and camera on with
                // the others off gives 0 + 1 + 1 = 2. Each += raises its own change notification.
                if (settings != null)
                {
                    if (settings.PhishingStatus)
                    {
                        FiltersAppliedCount += 1;
                    }
                    if (settings.PornographyStatus)
                    {
                        FiltersAppliedCount += 1;
                    }
                    if (settings.MicrophoneStatus)
                    {
                        FiltersAppliedCount += 1;
                    }
                    if (settings.CameraStatus)
                    {
                        FiltersAppliedCount += 1;
                    }
                    if (settings.AdsBlockStatus)
                    {
                        FiltersAppliedCount += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Shared guard for both commands: a valid subscription and an account that is not
        /// deactivated.
        /// </summary>
        private bool ProtectionCommandCanExecute()
        {
            return HasValidSubscription && !HasAccountDeactivated;
        }
        private async void ProtectionCommandExecute(object args)
        {
            // ProtectionStatus already holds the requested state here (true means start), so the
            // state before the click is its negation. That state is restored if the request fails.
            bool previousValue = !ProtectionStatus;
            try
            {
                // Because the method is async void, no caller can observe its exceptions, so both
                // failure paths are handled inside it.
                ServiceResult serviceResult = ProtectionStatus ? await mWSDnfServerProxy.StartProtection() : await mWSDnfServerProxy.StopProtection();
                // Only a non-null result with a success status counts.
                if (serviceResult != null && serviceResult.StatusCode == (int)StatusCodes.Success)
                {
                    // On success, the toast, the status text and the microphone helper all follow
                    // the new ProtectionStatus.
                    RaiseNotification();
                    SetShieldStatus();
                    mMicrophoneServiceHelper.ChangeMicrophoneState();
                    return;
                }
                // A non-success result shows its Error text and reverts the switch.
                ToastNotification.RaiseError("Web Shield", serviceResult.Error, 5);
                ProtectionStatus = previousValue;
            }
            catch (Exception ex)
            {
                ToastNotification.RaiseError("Web Shield", ex.Message, 5);
                ProtectionStatus = previousValue;
            }
        }
        private bool RefreshCommandCanExecute()
        {
            return HasValidSubscription && !HasAccountDeactivated;
        }
        private void RefreshCommandExecute(object obj)
        {
            try
            {
                RefreshRequestsCount();
            }
            catch (Exception ex)
            {
                ToastNotification.RaiseError("Web Shield", ex.Message, 5);
            }
        }
        /// <summary>
        /// Pulls a snapshot synchronously from the server proxy. Exceptions propagate: the refresh
        /// command shows them as a toast and RefreshSettings swallows them.
        /// </summary>
        private void RefreshRequestsCount()
        {
            var counters = mWSDnfServerProxy.GetCurrentStatistics();
            BlockedRequestsCount = counters.BlockedRequestsCount;
            TotalRequestsCount = counters.TotalRequestsCount;
        }

        private void RaiseNotification()
        {
            // After a successful stop, the message goes out through RaiseError rather than
            // RaiseSuccess.
            if (ProtectionStatus)
            {
                ToastNotification.RaiseSuccess("Web Shield", "You are protected now", 5);
            }
            else
            {
                ToastNotification.RaiseError("Web Shield", "You are not protected. Turn on the protection for safe browsing", 5);
            }
        }

        private void SetShieldStatus()
        {
            ShieldStatus = ProtectionStatus ? "You are protected" : "You are not protected";
        }
        #endregion
    }
}
