using System.Windows.Controls;
using wsDnsClient.ViewModels;

namespace wsDnsClient.Views
{
    /// <summary>
    /// The privacy page, shown for <see cref="PrivacyViewModel"/>.
    /// </summary>
    public partial class PrivacyView : UserControl
    {
        public PrivacyView()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as BaseViewModel)?.LoadedCommand.Execute(e);
        }
    }
}
