/*
 * View model for the account activation dialog, resolved fresh from the container each time. It
 * collects an email through binding and a password copied from the PasswordBox. Activation is
 * enabled only when both are filled, and it calls the account service while IsBusy is set.
 * Completion is reported through the service event rather than by the awaited call, and that event
 * flips Result.
 */
using System;
using System.Windows.Controls;
using wsDnsClient.Services;

namespace wsDnsClient.ViewModels
{
    /// <summary>
    /// Backs the activation dialog. Result turns true when the account service first reports a
    /// completed action, which signals that the dialog can close.
    /// </summary>
    public class ActivateViewModel : BaseViewModel
    {
        private readonly IAccountService mAccountService;
        private string mEmail;
        /// <summary>
        /// Nullable, though this class only ever sets it to true or false.
        /// </summary>
        private bool? mIsBusy;
        private bool mResult;

        public ActivateViewModel(IAccountService accountService) 
        {
            this.ActivateCommand = new CustomCommand(this.ActivateCommandExecute, this.ActivateCommandCanExecute);
            this.PasswordChangedCommand = new CustomCommand(this.PasswordChangedCommandExecute);
            this.mAccountService = accountService;
            // Each transient instance subscribes to the singleton service and unsubscribes once an
            // action completes, so earlier dialogs' handlers do not stay attached.
            this.mAccountService.NotifyOnActionCompleted += this.MAccountService_NotifyOnActionCompleted;

        }

        private void MAccountService_NotifyOnActionCompleted(object sender, EventArgs e)
        {
            this.mAccountService.NotifyOnActionCompleted -= this.MAccountService_NotifyOnActionCompleted;
            this.Result = true;
        }

        public string Email
        {
            get => this.mEmail;
            set
            {
                this.mEmail = value;
                this.RaisePropertyChanged("Email");
            }
        }

        /// <summary>
        /// Filled only by PasswordChangedCommand, because PasswordBox.Password is not a dependency
        /// property and cannot be bound; setting it raises no change notification.
        /// </summary>
        public string Password { get; private set; }

        public bool? IsBusy
        {
            get => this.mIsBusy;
            set
            {
                this.mIsBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        public bool Result
        {
            get => mResult;
            set
            {
                mResult = value;
                this.RaisePropertyChanged("Result");
            }
        }

        public CustomCommand ActivateCommand { get; private set; }
        public CustomCommand PasswordChangedCommand { get;  private set; }

        /// <summary>
        /// Adds nothing beyond the base behavior.
        /// </summary>
        public override void LoadedCommandExecute(object args)
        {
            base.LoadedCommandExecute(args);
        }

        private bool ActivateCommandCanExecute()
        {
            return (!string.IsNullOrWhiteSpace(this.Email) && !string.IsNullOrWhiteSpace(this.Password));
        }

        private async void ActivateCommandExecute(object obj)
        {
            this.IsBusy = true;
            // Cleared before each attempt, so a completion event during this call produces a
            // change from false to true.
            this.Result = false;
            try
            {
                await this.mAccountService.Activate(this.Email, this.Password);                
            }
            finally
            {
                // IsBusy is reset even when Activate throws.
                this.IsBusy = false;
            }
        }

        private void PasswordChangedCommandExecute(object obj)
        {
            var args = obj as System.Windows.RoutedEventArgs;
            if (args != null)
            {
                // OriginalSource is expected to be the PasswordBox that raised the event.
                this.Password = (args.OriginalSource as PasswordBox).Password;
            }
        }
    }
}
