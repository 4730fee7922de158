/*
 * Holds the state of the change password dialog. Two PasswordBox handlers copy the current and new
 * passwords into properties, and the update command, enabled only when both are non-blank, sets
 * Result to true. The class makes no service call itself; AccountViewModel reads CurrentPassword
 * and NewPassword after the dialog returns true and sends them.
 */
using System.Windows;
using System.Windows.Controls;
using wsDnsClient.Services;

namespace wsDnsClient.ViewModels
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        private string mCurrentPassword;
        private string mNewPassword;
        /// <summary>
        /// Set to true by UpdateCommand and never reset by this class.
        /// </summary>
        private bool mResult;

        public ChangePasswordViewModel()
        {
            this.CurrentPasswordChangedCommand = new CustomCommand(this.CurrentPasswordCommandExecute);
            this.NewPasswordChangedCommand = new CustomCommand(this.NewPasswordCommandExecute);
            // UpdateCommandCanExecute gates the update command, so Result cannot become true while
            // either password is null, empty or whitespace.
            this.UpdateCommand = new CustomCommand(this.UpdateCommandExecute, this.UpdateCommandCanExecute);
        }
        

        public string CurrentPassword
        {
            get => this.mCurrentPassword;
            set { 
                this.mCurrentPassword = value;
                this.RaisePropertyChanged("CurrentPassword");
            }
        }
        
        public string NewPassword
        {
            get => this.mNewPassword;
            set { 
                this.mNewPassword = value;
                this.RaisePropertyChanged("NewPassword");
            }
        }

        public bool Result
        {
            get => this.mResult;
            set
            {
                this.mResult = value;
                this.RaisePropertyChanged("Result");
            }
        }
                
        public CustomCommand CurrentPasswordChangedCommand { get; private set; }
        
        public CustomCommand NewPasswordChangedCommand { get; private set; }

        public CustomCommand UpdateCommand { get; private set; }
        
        private void UpdateCommandExecute(object obj)
        {
            this.Result = true;
        }

        private bool UpdateCommandCanExecute()
        {
            if(string.IsNullOrWhiteSpace(this.CurrentPassword) || string.IsNullOrWhiteSpace(this.NewPassword))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Receives the routed event arguments of the current password box; arguments of any other
        /// type are ignored.
        /// </summary>
        private void CurrentPasswordCommandExecute(object obj)
        {
            var args = obj as RoutedEventArgs;
            if(args != null)
            {
                this.CurrentPassword = (args.OriginalSource as PasswordBox).Password;
            }
        }
        
        /// <summary>
        /// Works like the handler above, but for the new password box.
        /// </summary>
        private void NewPasswordCommandExecute(object obj)
        {
            var args = obj as RoutedEventArgs;

            if(args != null)
            {
                this.NewPassword = (args.OriginalSource as PasswordBox).Password;
            }
        }
    }
}
