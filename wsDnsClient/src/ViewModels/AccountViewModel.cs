/*
 * Backs the account page. RefreshSettings reads settings from the settings service and, for
 * subscriptions other than free, builds a CurrentUser display model from the account data. It runs
 * again whenever the account service reports a completed action. The change password command opens
 * a modal dialog with a fresh ChangePasswordViewModel. When that dialog returns true, the command
 * sends the entered passwords and the current user's email to the account service, and the
 * dashboard shows its busy state meanwhile.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Common.Contract;
using Common.Data;
using LightInject;
using wsDnsClient.Channel;
using wsDnsClient.Models;
using wsDnsClient.Services;
using wsDnsClient.Views;

namespace wsDnsClient.ViewModels
{
    public class AccountViewModel : BaseViewModel
    {
        private User mCurrentUser;
        private readonly ISettingsService mSettingsService;
        private readonly IAccountService mAccountService;

        public AccountViewModel(ISettingsService settingsService, IAccountService accountService, WSDnfClientCallback callback) : base(callback)
        {
            this.mSettingsService = settingsService;
            this.mAccountService = accountService;
            this.ChangePasswordCommand = new CustomCommand(this.ChangePasswordCommandExecute);
            // Both this class and the service are container singletons, so this subscription lasts
            // for the whole app and refreshes after any account action, including the password
            // change below.
            this.mAccountService.NotifyOnActionCompleted += this.AccountService_NotifyOnActionCompleted;
        }

        public User CurrentUser
        {
            get => mCurrentUser;
            set
            {
                mCurrentUser = value;
                RaisePropertyChanged("CurrentUser");
            }
        }


        public ICommand ChangePasswordCommand { get;  }

        private void AccountService_NotifyOnActionCompleted(object sender, EventArgs e)
        {
            this.RefreshSettings();
        }

        private async void ChangePasswordCommandExecute(object obj)
        {
            // Resolved from the container on every call; it is registered transient, so passwords
            // from an earlier dialog do not carry over.
            var viewModel = App.Container.GetInstance<ChangePasswordViewModel>();

            var changePasswordWindow = new ChangePasswordWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = viewModel
            };

            if (changePasswordWindow.ShowDialog() == true)
            {
                var mainViewModel = Application.Current.MainWindow.DataContext as DashBoardViewModel;
                if(mainViewModel != null)
                {
                    mainViewModel.IsBusy = true;
                }
                // The finally block clears the dashboard busy flag even if ChangePassword throws;
                // the exception still leaves this async void handler.
                try
                {
                    await mAccountService.ChangePassword(CurrentUser.Email, viewModel.CurrentPassword, viewModel.NewPassword);
                }
                finally
                {
                    if(mainViewModel != null)
                    {
                        mainViewModel.IsBusy = false;
                    }
                }
            }
        }

        public override void RefreshSettings()
        {
            // Any exception while reading or mapping is swallowed, which leaves CurrentUser as it
            // was.
            try
            {
                SettingsMetadata settings = this.mSettingsService.GetSettings();

                if (settings != null)
                {

                    // Runs before the Free check, so account properties are updated for free
                    // accounts too, while CurrentUser keeps its previous value.
                    this.UpdateAccountProperties(settings.Account);

                    if (this.SubscriptionType == SubscriptionType.Free)
                    {
                        return;
                    }

                    var account = settings.Account;

                    // SubscriptionEnd is Unix seconds, formatted as day, full month name and year
                    // in the current culture; the two status strings come from IsActive and
                    // HasAccountDeactivated.
                    this.CurrentUser = new Models.User
                    {
                        Id = account.User?.UserId,
                        DisplayName = account.User?.Name,
                        Email = account.User?.Email,
                        SubscriptionType = account.Subscription?.SubscriptionStatus,
                        SubscriptionEndDate = DateTimeOffset.FromUnixTimeSeconds((long)account.Subscription?.SubscriptionEnd).ToString("dd MMMM yyyy"),
                        SubscriptionStatus = account.IsActive ? "Active" : "Not Active",
                        PlanDescription = account.Plan?.PlanDescription,
                        DeviceStatus = this.HasAccountDeactivated ? "Not Active" : "Active",
                    };


                }
            }
            catch { }

        }
    }
}
