using System.Windows;
using wsDnsClient.ViewModels;

namespace wsDnsClient.Views
{
    /// <summary>
    /// Signs in and activates this device; closes when the account service reports completion.
    /// </summary>
    public partial class ActivateWindow : Window
    {
        public ActivateWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as BaseViewModel)?.LoadedCommand.Execute(e);
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ActivateViewModel)?.PasswordChangedCommand.Execute(e);
        }
    }
}
