/*
 * Receives notifications pushed by the server through the IWSDnfClientCallback contract and
 * re-raises each one as a .NET event on this object, with the callback object as sender. Each
 * Notify method raises exactly one event, synchronously inside the call, and does nothing when no
 * handler is attached because of the null-conditional invoke.
 */
using Common.Contract;
using Common.Data;
using System;

namespace wsDnsClient.Channel
{
  public  class WSDnfClientCallback : IWSDnfClientCallback
    {
        public event EventHandler<AccountMetadata> AccountUpdatedNotificationReceived;
        public event EventHandler SettingsDataChanged;

        public event EventHandler<ServiceResult> ErrorOccurred;
        public event EventHandler<ProcessMetadata> MicAccessNotificationReceived;
        public event EventHandler<ProcessMetadata> CameraAccessNotificationReceived;
        public event EventHandler<StatisticsMetadata> StatisticsDataReceived;
        public event EventHandler<ThreatUpdateEventChangedArgs> ThreatUpdateProgressChanged;



        public void NotifyOnAccountStateChanged(AccountMetadata accountMetadata)
        {
            AccountUpdatedNotificationReceived?.Invoke(this, accountMetadata);
        }

        public void NotifyOnCameraAccess(ProcessMetadata data)
        {
            CameraAccessNotificationReceived?.Invoke(this, data);
        }

        public void NotifyOnError(ServiceResult error)
        {
            ErrorOccurred?.Invoke(this, error);
        }

        public void NotifyOnMicrophoneAcccess(ProcessMetadata data)
        {
            MicAccessNotificationReceived?.Invoke(this, data);
        }

        public void NotifyOnSettingsChanged()
        {
            // SettingsDataChanged carries no payload, so handlers get an empty EventArgs and must
            // fetch the current settings themselves.
            SettingsDataChanged?.Invoke(this, new EventArgs());
        }

        public void NotifyOnStatisticsData(StatisticsMetadata data)
        {
            StatisticsDataReceived?.Invoke(this, data);
        }

        public void NotifyOnThreatUpdateProgressChanged(ThreatUpdateEventChangedArgs data)
        {
            ThreatUpdateProgressChanged?.Invoke(this, data);
        }
    }
}
