/*
 * Hosts the main window's shell state. One of five injected page view models sits in
 * CurrentViewModel, and navigation commands swap it; window commands minimize, close, or hide the
 * window to a notification-area icon. From construction on, a background loop calls Connect on the
 * server every three seconds and publishes the result as IsConnected. When the view loads,
 * LoadedCommandExecute waits a bounded time for the server, then on the UI thread clears IsBusy,
 * runs RefreshSettings to build the subscription message and protection setting from the stored
 * account, and checks for threat updates. Account, microphone and camera events either re-run
 * RefreshSettings or raise toast errors on the dispatcher.
 */
using Common.Contract;
using Common.Data;
using Common.Utilities;

using LightInject;

using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

using wsDnsClient.Channel;
using wsDnsClient.Services;
using wsDnsClient.UI;
using wsDnsClient.Views;

using Application = System.Windows.Application;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace wsDnsClient.ViewModels
{
    public class DashBoardViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by RefreshSettings from the account's user id, or null when the account has no user.
        /// BuyCommandExecute places it in the purchase link.
        /// </summary>
        private string mAccountId;
        private string _versionNumber;
        private bool mBusy = false;
        /// <summary>
        /// Created by InitializeTray and made visible only by CloseToTray; a double-click on the
        /// icon hides it again.
        /// </summary>
        private NotifyIcon mTrayIcon;

        private readonly ProtectionViewModel mProtectionViewModel;
        private readonly PrivacyViewModel mPrivacyViewModel;
        private readonly SettingsViewModel mSettingsViewModel;
        private readonly AccountViewModel mAccountViewModel;
        private readonly AnalyticsViewModel mAnalyticsViewModel;

        private readonly IWSDnfServer mWsDnfServer;
        private readonly ISettingsService mSettingsService;
        private readonly IAccountService mAccountService;
        private readonly IMicrophoneService mMicrophoneService;
        private readonly IMicrophoneServiceHelper mMicrophoneServiceHelper;

        private BaseViewModel mCurrentViewModel;

        public DashBoardViewModel(
            ProtectionViewModel protectionViewModel,
            PrivacyViewModel privacyViewModel,
            SettingsViewModel settingsViewModel,
            AccountViewModel accountViewModel,
            AnalyticsViewModel analyticsViewModel,

            IWSDnfServer wsDnfServer,
            ISettingsService settingsService,
            IAccountService accountService,
            IMicrophoneService microphoneService,
            IMicrophoneServiceHelper microphoneServiceHelper,

            WSDnfClientCallback callback
        ) : base(callback)
        {
            mProtectionViewModel = protectionViewModel;
            mPrivacyViewModel = privacyViewModel;
            mSettingsViewModel = settingsViewModel;
            mAccountViewModel = accountViewModel;
            mAnalyticsViewModel = analyticsViewModel;
            mWsDnfServer = wsDnfServer;
            mSettingsService = settingsService;
            mAccountService = accountService;
            mMicrophoneService = microphoneService;
            mMicrophoneServiceHelper = microphoneServiceHelper;

            // The protection page is the first page shown. It is assigned through the property so
            // the change notification is raised.
            CurrentViewModel = protectionViewModel;
            // Taken from the executing assembly's version, so it prints as four dot-separated
            // parts, for example 1.2.0.0.
            VersionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Each navigation command only replaces CurrentViewModel with one of the injected page
            // instances. These are held for the lifetime of this object, so a page is the same
            // instance on every visit.
            ProtectionCommand = new CustomCommand(RedirectToProtectionView, null);
            PrivacyCommand = new CustomCommand(RedirectToPrivacyView, null);
            SettingsCommand = new CustomCommand(RedirectToSettingsView, null);
            AccountCommand = new CustomCommand(RedirectToAccountView, null);
            AnalyticsCommand = new CustomCommand(RedirectToAnalyticsView, null);

            CloseWindowCommand = new CustomCommand(CloseWindow, null);
            MinimizeWindowCommand = new CustomCommand(MinimizeWindow, null);

            StartMyTrialCommand = new CustomCommand(StartMyTrialCommandExecute, null);
            ActivateCommand = new CustomCommand(ActivateCommandExecute, null);
            DeactivateCommand = new CustomCommand(DeactivateCommandExecute, null);

            BuyCommand = new CustomCommand(BuyCommandExecute, null);

            // Besides the commands, these three subscriptions are the only inputs. Their handlers
            // either refresh the settings or raise toasts.
            mMicrophoneService.OnActiveEvent += MicrophoneService_OnActiveEvent;
            mAccountService.NotifyOnActionCompleted += AccountService_OnNotifyOnActionCompleted;

            callback.CameraAccessNotificationReceived += OnCameraAccessNotificationReceived;
            // Polls for the life of the process. Each pass records whether Connect succeeded, then
            // waits 3000 ms, so IsConnected can lag the real state by about three seconds plus the
            // time Connect takes. IsConnected is set from a thread-pool thread here, not from the
            // dispatcher.
            Task.Run(async () =>
            {
                while (true)
                {
                    IsConnected = mWsDnfServer.Connect();
                    await Task.Delay(3000);
                }
            });


            InitializeTray();
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the same page is assigned again.
        /// </summary>
        public BaseViewModel CurrentViewModel
        {
            get => mCurrentViewModel;
            set
            {
                mCurrentViewModel = value;
                RaisePropertyChanged(nameof(CurrentViewModel));
            }
        }

        public ICommand ProtectionCommand { get; }
        public ICommand PrivacyCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand AccountCommand { get; }
        public ICommand AnalyticsCommand { get; }

        public ICommand StartMyTrialCommand { get; }
        public CustomCommand ActivateCommand { get; }
        public CustomCommand DeactivateCommand { get; }
        public CustomCommand BuyCommand { get; }

        public ICommand CloseWindowCommand { get; }
        public ICommand MinimizeWindowCommand { get; }
        public string VersionNumber
        {
            get { return _versionNumber; }
            set
            {
                _versionNumber = value;
                RaisePropertyChanged(nameof(VersionNumber));
            }
        }
        public bool IsBusy
        {
            get { return mBusy; }
            set
            {
                mBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        private bool mIsConnected;
        public bool IsConnected
        {
            get { return mIsConnected; }
            set
            {
                mIsConnected = value;
                RaisePropertyChanged(nameof(IsConnected));
            }
        }

        /// <summary>
        /// The icon is created hidden, which is NotifyIcon's default, and its only menu item shuts
        /// the application down. Any exception during setup is caught and ignored, so the
        /// constructor still completes.
        /// </summary>
        private void InitializeTray()
        {
            try
            {
                mTrayIcon = new NotifyIcon();
                // Disposed when the application exits, so no icon is left in the notification area.
                Application.Current.Exit += (s, e) => mTrayIcon.Dispose();
                mTrayIcon.Text = "Web Shield";
                // Loads the icon from a resource compiled into the application through a WPF pack
                // URI.
                var iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/logo.ico")).Stream;
                mTrayIcon.Icon = new Icon(iconStream);
                mTrayIcon.MouseDoubleClick += OnTrayIconDoubleClick;
                mTrayIcon.ContextMenu = new ContextMenu();
                mTrayIcon.ContextMenu.MenuItems.Add(new MenuItem("Exit", (s, e) =>
                {
                    Application.Current.Shutdown();
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reverses CloseToTray: the window is shown and restored to normal state, then the tray
        /// icon is hidden.
        /// </summary>
        private void OnTrayIconDoubleClick(object sender, MouseEventArgs e)
        {
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            mTrayIcon.Visible = false;
        }

        /// <summary>
        /// Opens the activation dialog modally, owned by the main window. ShowDialog blocks this
        /// handler until the dialog closes. Its view model is resolved from the application
        /// container each time.
        /// </summary>
        private void ActivateCommandExecute(object obj)
        {
            new ActivateWindow()
            {
                Owner = Application.Current.MainWindow,
                DataContext = App.Container.GetInstance<ActivateViewModel>()
            }.ShowDialog();

        }

        /// <summary>
        /// IsBusy stays true until the awaited Deactivate completes or throws, and the finally
        /// block resets it either way. No refresh happens here; the dashboard refreshes when the
        /// account service raises NotifyOnActionCompleted.
        /// </summary>
        private async void DeactivateCommandExecute(object obj)
        {
            IsBusy = true;
            try
            {
                await mAccountService.Deactivate();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same busy pattern as deactivation, around the trial request.
        /// </summary>
        private async void StartMyTrialCommandExecute(object obj)
        {
            IsBusy = true;
            try
            {
                await mAccountService.StartTrial();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// IsBusy is set on the calling thread before the background wait starts, so the view shows
        /// busy at once.
        /// </summary>
        public override void LoadedCommandExecute(object args)
        {
            IsBusy = true;

            Task.Run(async () =>
            {
                var startTime = TimeUtils.Now();
                var wasServiceRunning = true;
                // If the first Connect succeeds, wasServiceRunning stays true and the refresh runs
                // immediately. Otherwise it retries every 2000 ms and stops once TimeUtils.Elapsed
                // exceeds 30 in TimeUtils' own units, even if it never connected.
                while (!mWsDnfServer.Connect())
                {
                    wasServiceRunning = false;
                    if (TimeUtils.Elapsed(startTime) > 30ul)
                    {
                        break;
                    }
                    await Task.Delay(2000);
                }

                // After any failed first attempt there is an extra 5000 ms pause, whether or not a
                // later attempt connected.
                if (!wasServiceRunning)
                {
                    await Task.Delay(5000);
                }

                // Runs on the UI thread so that bound properties and toasts are touched by the
                // dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsBusy = false;
                    RefreshSettings();
                    NotifyIfThreatUpdateAvailable();
                });
            });
        }

        /// <summary>
        /// If there are no settings, the method returns and every property keeps its previous
        /// value, including the message. SubscriptionType and HasAccountDeactivated are read after
        /// UpdateAccountProperties has received the account.
        /// </summary>
        public override void RefreshSettings()
        {
            try
            {
                var settingsData = mSettingsService.GetSettings();
                if (settingsData == null)
                {
                    return;
                }

                var accountMetadata = settingsData.Account;

                UpdateAccountProperties(accountMetadata);

                // Cleared first. A type with no case, or Standard with 15 or more days left and no
                // deactivation, therefore ends with an empty message.
                SubscriptionTypeMessage = string.Empty;

                var timeRemaining = TimeSpan.Zero;

                switch (SubscriptionType)
                {
                    case SubscriptionType.None:
                        SubscriptionTypeMessage = $"Start your {accountMetadata.Plan.PlanLength} days trial for premium features and uninterupted service";
                        break;
                    case SubscriptionType.Trial:
                        timeRemaining = accountMetadata.Subscription.SubscriptionEnd.GetTimeRemaining();
                        SubscriptionTypeMessage = $"Your trial expires in {timeRemaining.ToDisplayText()}. Upgrade today to continue using all features";
                        break;
                    // An expired subscription turns protection off in the stored settings and
                    // raises a toast error with a duration of 10.
                    case SubscriptionType.Expired:
                        mSettingsService.SetSettings(Settings.protection_status.ToString(), false);
                        SubscriptionTypeMessage = "Your subscription has expired. Please renew to continue using all features";
                        ToastNotification.RaiseError("Web Shield", SubscriptionTypeMessage, 10);
                        break;
                    case SubscriptionType.Standard:
                        timeRemaining = accountMetadata.Subscription.SubscriptionEnd.GetTimeRemaining();
                        // Days counts whole days only. For example, 14 days 23 hours gives 14 and
                        // shows the warning, while 15 days 1 hour gives 15 and shows none.
                        if (timeRemaining.Days < 15)
                        {
                            SubscriptionTypeMessage = $"Your subscription will expire in {timeRemaining.ToDisplayText()}.";
                        }
                        // Checked after the expiry warning, so the deactivation message replaces
                        // it when both apply.
                        if (HasAccountDeactivated)
                        {
                            SubscriptionTypeMessage = "Activate the device or upgrade to premium subscription and resume the services";
                        }
                        break;
                }

                mAccountId = accountMetadata.User?.UserId;

                // Independent of the subscription type: an unactivated device also gets protection
                // switched off.
                if (!accountMetadata.IsDeviceActivated)
                {
                    mSettingsService.SetSettings(Settings.protection_status.ToString(), false);
                }

                // Called last, after any protection change above has been written.
                mMicrophoneServiceHelper.ChangeMicrophoneState();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only minimizes the window; the tray icon is not involved.
        /// </summary>
        private void MinimizeWindow(object args)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void CloseWindow(object args)
        {
            // HideOnClose is read from the settings page instance, so the choice follows that view
            // model's current value.
            if (mSettingsViewModel.HideOnClose)
            {
                CloseToTray();
                return;
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// The tray icon is made visible before the window is hidden, leaving the icon's
        /// double-click as the way to restore the window.
        /// </summary>
        public void CloseToTray()
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            mTrayIcon.Visible = true;
            Application.Current.MainWindow.Hide();
        }

        private void RedirectToAccountView(object args)
        {
            CurrentViewModel = mAccountViewModel;
        }

        private void RedirectToAnalyticsView(object args)
        {
            CurrentViewModel = mAnalyticsViewModel;
        }

        private void RedirectToSettingsView(object args)
        {
            CurrentViewModel = mSettingsViewModel;
        }

        private void RedirectToPrivacyView(object args)
        {
            CurrentViewModel = mPrivacyViewModel;
        }

        private void RedirectToProtectionView(object args)
        {
            CurrentViewModel = mProtectionViewModel;
        }

        /// <summary>
        /// Opens the purchase link with the default handler and puts the account id in the query. A
        /// null id interpolates as an empty value.
        /// </summary>
        private void BuyCommandExecute(object obj)
        {
            Process.Start($"https://store.example/subscriptions/webshield?uid={mAccountId}&pc=1");
        }

        /// <summary>
        /// Task.Run lets the handler return at once, and the toast is then built on the UI thread
        /// through Invoke.
        /// </summary>
        private void MicrophoneService_OnActiveEvent(uint processId, string processPath)
        {
            Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // A process that has already exited is named by the path the service read.
                    string processName;
                    // For example, process id 4242 running notepad gives "notepad.exe". If the id
                    // no longer resolves, the file name taken from processPath is used instead.
                    try { processName = $"{Process.GetProcessById((int)processId).ProcessName}.exe"; }
                    catch { processName = Path.GetFileName(processPath); }
                    // The toast is raised with a duration of 600, far longer than the 10 used for
                    // subscription toasts.
                    ToastNotification.RaiseError("Microphone Protection", $"Process '{processName}' is accessing your microphone.", 600);
                });
            });
        }

        private void OnCameraAccessNotificationReceived(object sender, ProcessMetadata e)
        {
            Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Uses the full path from the notification as the process name, unlike the
                    // microphone toast.
                    ToastNotification.RaiseError("Camera Protection", $"Process '{e.Path}' is accessing your camera.", 600);
                });
            });
        }

        /// <summary>
        /// Any completed account action rebuilds the subscription message and protection state from
        /// freshly read settings.
        /// </summary>
        private void AccountService_OnNotifyOnActionCompleted(object sender, EventArgs e)
        {
            RefreshSettings();
        }

        private void NotifyIfThreatUpdateAvailable()
        {
            // Only trial and standard subscriptions ask the server about threat updates, so None
            // and Expired never see this toast.
            if (SubscriptionType == SubscriptionType.Trial || SubscriptionType == SubscriptionType.Standard)
            {
                if (mWsDnfServer.IsThreatUpdateAvailable())
                {
                    ToastNotification.RaiseSuccess("Web Shield - Protection Update ", "New protection update is available for your system. Please update your threat definitions immediately", 10);
                }
            }
        }
    }
}
