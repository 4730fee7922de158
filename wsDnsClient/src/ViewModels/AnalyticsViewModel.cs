/*
 * Supplies the analytics view with two lists fetched from the server: threat statistics and camera
 * access history. Threat statistics load when the view loads and reload when tab 0 is selected.
 * Camera history is fetched only when tab 1 is selected. Each load clears the bound collection and
 * refills it item by item, so the view sees every change.
 */
using Common.Contract;
using Common.Data;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using wsDnsClient.Services;
using wsDnsClient.UI;

namespace wsDnsClient.ViewModels
{
    public class AnalyticsViewModel : BaseViewModel
    {
        private readonly IWSDnfServer mWSDnfServer;

        public AnalyticsViewModel(IWSDnfServer wsDnfServer)
        {
            mWSDnfServer = wsDnfServer;
            TabSelectionChangedCommand = new CustomCommand(TabSelectionChangedExecute);
        }

        public ObservableCollection<CameraAccessEntry> CameraAccessHistoryCollection { get; } = new ObservableCollection<CameraAccessEntry>();

        public ObservableCollection<StatisticsMetadata> ThreatHistoryCollection { get; } = new ObservableCollection<StatisticsMetadata>();

        public ICommand TabSelectionChangedCommand { get; }

        /// <summary>
        /// The parameter must be the selected tab index as a boxed int, and any index other than 0
        /// or 1 does nothing.
        /// </summary>
        private void TabSelectionChangedExecute(object obj)
        {
            if ((int)obj == 0)
            {
                // Unlike the load path, a server failure here is not caught and propagates out of
                // the command.
                ThreatHistoryCollection.Clear();
                mWSDnfServer.GetStatistics().ForEach(e =>
                {
                    ThreatHistoryCollection.Add(e);
                });
                return;
            }
            if ((int)obj == 1)
            {
                CameraAccessHistoryCollection.Clear();
                mWSDnfServer.GetCameraAccessHistory().ForEach(e =>
                {
                    CameraAccessHistoryCollection.Add(e);
                });
            }
        }

        public override void LoadedCommandExecute(object args)
        {
            base.LoadedCommandExecute(args);
            
            try
            {
                ThreatHistoryCollection.Clear();
                mWSDnfServer.GetStatistics().ForEach(e =>
                {
                    ThreatHistoryCollection.Add(e);
                });
            }
            catch (Exception ex)
            {
                // The collection was cleared before the fetch, so a failed fetch leaves the list
                // empty.
                ToastNotification.RaiseError("Web Shield", ex.Message, 5);
            }
        }
    }
}
