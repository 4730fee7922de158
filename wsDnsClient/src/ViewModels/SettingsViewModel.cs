/*
 * Backs the settings page, which has two toggles (hide on close and auto-start) and a
 * threat-database update button. The toggles are written to the server through the settings
 * service. The button's availability depends on two private flags. These flags are set from the
 * server when the page loads and from progress events on the client callback. The same events also
 * set the Status text shown with the button. RefreshSettings copies the stored settings and
 * account details into the bound properties. The update command has no explicit change
 * notification, so the button reflects flag changes only when WPF requeries CanExecute.
 */
using Common.Contract;
using Common.Data;
using System;
using System.Windows;
using System.Windows.Input;
using wsDnsClient.Channel;
using wsDnsClient.Services;

namespace wsDnsClient.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        private readonly ISettingsService mSettingsService;
        private readonly IWSDnfServer mWSDnfServer;
        private bool mHideOnClose = false;
        private bool mAutoStartOnStartup = false;
        private string mStatus;
        /// <summary>
        /// Set from the server on each load and cleared when an update completes. Together with
        /// mUpdateInProgress it gates UpdateThreatsCommand.
        /// </summary>
        private bool mUpdateAvailable = false;
        /// <summary>
        /// Set by the Started progress event and cleared by Completed, Failed, or a load while the
        /// dashboard is disconnected.
        /// </summary>
        private bool mUpdateInProgress = false;

        public SettingsViewModel(ISettingsService settingsService, WSDnfClientCallback callback, IWSDnfServer wsDnfServer) : base(callback)
        {
            mSettingsService = settingsService;
            mWSDnfServer = wsDnfServer;

            AutoStartOnStartupCommand = new CustomCommand(AutoStartOnStartupExecute);
            HideOnCloseCommand = new CustomCommand(HideOnCloseExecute);
            UpdateThreatsCommand = new CustomCommand(UpdateThreatsExecute, UpdateThreatsCanExecute);

            callback.ThreatUpdateProgressChanged += Callback_ThreatUpdateProgressChanged;
        }

        public bool HideOnClose
        {
            get => mHideOnClose;
            set
            {
                mHideOnClose = value;
                RaisePropertyChanged("HideOnClose");
            }
        }

        public bool AutoStartOnStartup
        {
            get => mAutoStartOnStartup;
            set
            {
                mAutoStartOnStartup = value;
                RaisePropertyChanged("AutoStartOnStartup");

            }
        }

        public string Status
        {
            get => mStatus;
            set
            {
                mStatus = value;
                RaisePropertyChanged("Status");
            }
        }

        public ICommand AutoStartOnStartupCommand { get; }
        
        public ICommand HideOnCloseCommand { get; }
        
        public ICommand UpdateThreatsCommand { get; }

        public override void LoadedCommandExecute(object args)
        {
            base.LoadedCommandExecute(args);

            try
            {
                // Re-read on every load, so the button reflects whether the server currently
                // offers a threat update.
                mUpdateAvailable = mWSDnfServer.IsThreatUpdateAvailable();

                //Reset everything
                var vm = Application.Current.MainWindow.DataContext as DashBoardViewModel;
                // Only when the dashboard reports no connection are the busy flag and status
                // cleared. A missing or differently typed main-window view model leaves them
                // untouched.
                if (vm != null && !vm.IsConnected)
                {
                    mUpdateInProgress = false;
                    Status = string.Empty;
                }
            }
            catch { }
        }
        
        public override void RefreshSettings()
        {
            try
            {
                var settings = mSettingsService.GetSettings();
                if (settings != null)
                {
                    AutoStartOnStartup = settings.AutoStartOnStartup;
                    HideOnClose = settings.HideOnClose;
                    UpdateAccountProperties(settings.Account);
                }
            }
            catch
            {

            }
        }

        private void AutoStartOnStartupExecute(object obj)
        {
            // The binding has already flipped the toggle, and the service returns the value that
            // should stay. So on a failed write the checkbox reverts to its previous state.
            AutoStartOnStartup = mSettingsService.SetSettings(Settings.auto_start_at_startup.ToString(), AutoStartOnStartup);
        }

        private void HideOnCloseExecute(object obj)
        {
            HideOnClose = mSettingsService.SetSettings(Settings.hide_on_close.ToString(), HideOnClose);
        }

        private void UpdateThreatsExecute(object obj)
        {
            // Only requests the update. Progress arrives later through
            // Callback_ThreatUpdateProgressChanged, which sets the busy flag.
            mWSDnfServer.UpdateThreats();
        }

        private bool UpdateThreatsCanExecute()
        {
            // Enabled only when an update exists and none is running. For example, after Completed
            // both flags make it false until a later load finds a new update.
            return mUpdateAvailable && !mUpdateInProgress;
        }

        private void Callback_ThreatUpdateProgressChanged(object sender, ThreatUpdateEventChangedArgs e)
        {
            // Progress is shown as a percentage, so a value of 40 becomes "40%".
            if (e.Status == UpdateStatus.Started)
            {
                Status = e.Progress + "%";
                mUpdateInProgress = true;
            }

            // Started is checked separately from the chain below, so that status sets the
            // progress text and the busy flag without reaching the other branches.
            if (e.Status == UpdateStatus.Completed)
            {
                Status = string.Empty;
                mUpdateInProgress = false;
                mUpdateAvailable = false;
            }
            else if (e.Status == UpdateStatus.Failed)
            {
                // Failed leaves mUpdateAvailable true, so the button becomes usable again for a
                // retry.
                Status = e.Error;
                mUpdateInProgress = false;
            }
            else if (e.Status == UpdateStatus.InProgress)
            {
                // InProgress only refreshes the text, since the busy flag was already set by
                // Started.
                Status = e.Progress + "%";
            }
        }
    }
}
