using System.Windows.Controls;
using wsDnsClient.ViewModels;

namespace wsDnsClient.Views
{
    /// <summary>
    /// The protection page, shown for <see cref="ProtectionViewModel"/>.
    /// </summary>
    public partial class ProtectionView : UserControl
    {
        public ProtectionView()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as BaseViewModel)?.LoadedCommand.Execute(e);
        }
    }
}
