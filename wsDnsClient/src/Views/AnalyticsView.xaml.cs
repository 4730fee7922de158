using System.Windows.Controls;
using wsDnsClient.ViewModels;

namespace wsDnsClient.Views
{
    /// <summary>
    /// The analytics page, shown for <see cref="AnalyticsViewModel"/>.
    /// </summary>
    public partial class AnalyticsView : UserControl
    {
        public AnalyticsView()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as BaseViewModel)?.LoadedCommand.Execute(e);
        }

        /// <summary>
        /// Hands the tab index on; selections inside the grids bubble up here too and are skipped.
        /// </summary>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == sender && DataContext is AnalyticsViewModel viewModel)
            {
                viewModel.TabSelectionChangedCommand.Execute(((TabControl)sender).SelectedIndex);
            }
        }
    }
}
