using System.Windows;
using wsDnsClient.ViewModels;

namespace wsDnsClient.Views
{
    /// <summary>
    /// Adds and removes blacklisted websites; Save stores the whole list.
    /// </summary>
    public partial class ManageWebsitesWindow : Window
    {
        public ManageWebsitesWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as BaseViewModel)?.LoadedCommand.Execute(e);
        }
    }
}
