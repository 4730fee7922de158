using System.Windows.Controls;
using wsDnsClient.ViewModels;

namespace wsDnsClient.Views
{
    /// <summary>
    /// The account page, shown for <see cref="AccountViewModel"/>.
    /// </summary>
    public partial class AccountView : UserControl
    {
        public AccountView()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as BaseViewModel)?.LoadedCommand.Execute(e);
        }
    }
}
