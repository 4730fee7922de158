using System.Windows;
using wsDnsClient.ViewModels;

namespace wsDnsClient.Views
{
    /// <summary>
    /// Asks for the current and the new password; returns true when the user confirms.
    /// </summary>
    public partial class ChangePasswordWindow : Window
    {
        public ChangePasswordWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as BaseViewModel)?.LoadedCommand.Execute(e);
        }

        private void OnCurrentPasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ChangePasswordViewModel)?.CurrentPasswordChangedCommand.Execute(e);
        }

        private void OnNewPasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ChangePasswordViewModel)?.NewPasswordChangedCommand.Execute(e);
        }
    }
}
