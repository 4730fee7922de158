using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using Common;
using Common.Contract;
using Common.Data;
using Microsoft.Win32;
using wsDnfService.Services;
using wsDnfService.Services.Protection;

namespace wsDnfService
{
    /// <summary>
    /// The hub behind WSDnfServer: keeps every connected client's callback and tells each of them
    /// every event; hands each operation to its service.
    /// </summary>
    public class WSClientService : IWSClientService
    {
        private readonly List<IWSDnfClientCallback> mClients = new List<IWSDnfClientCallback>();
        private readonly object mCameraLock = new object();
        private readonly ISettingsService mSettingsService;
        private readonly IWSDatabaseService mWSDatabaseService;
        private readonly IAccountService mAccountService;
        private readonly IUpdateService mUpdateService;
        private readonly ICameraService mCameraService;
        private readonly DnsRequestHandler mDnsRequestHandler;
        private bool mCameraMonitoring;
        private Task mDelivery = Task.CompletedTask;

        public WSClientService(ISettingsService settingsService, IWSDatabaseService wsDatabaseService, IAccountService accountService, IUpdateService updateService, ICameraService cameraService, DnsRequestHandler dnsRequestHandler)
        {
            mSettingsService = settingsService;
            mWSDatabaseService = wsDatabaseService;
            mAccountService = accountService;
            mUpdateService = updateService;
            mCameraService = cameraService;
            mDnsRequestHandler = dnsRequestHandler;

            mAccountService.AccountStateChanged += (s, account) => Notify(c => c.NotifyOnAccountStateChanged(account));
            mWSDatabaseService.StatisticsDataReceived += (s, data) => Notify(c => c.NotifyOnStatisticsData(data));
            mUpdateService.ThreatUpdateEventChanged += (s, data) => Notify(c => c.NotifyOnThreatUpdateProgressChanged(data));
            mCameraService.OnCameraAccess += OnCameraAccess;
        }

        /// <summary>
        /// Keeps the calling client's callback channel; calling again changes nothing.
        /// </summary>
        public bool Connect()
        {
            return Connect(OperationContext.Current?.GetCallbackChannel<IWSDnfClientCallback>());
        }

        /// <summary>
        /// Keeps a client's callback; Connect() hands in the one of the WCF caller.
        /// </summary>
        public bool Connect(IWSDnfClientCallback callback)
        {
            if (callback == null)
            {
                return false;
            }

            lock (mClients)
            {
                if (!mClients.Contains(callback))
                {
                    mClients.Add(callback);
                }
            }
            return true;
        }

        public bool IsThreatUpdateAvailable()
        {
            return mUpdateService.IsThreatUpdateAvailable;
        }

        public void UpdateThreats()
        {
            mUpdateService.UpdateThreats();
        }

        public ServiceResult StartProtection()
        {
            var result = mDnsRequestHandler.Start();
            if (result.StatusCode == (int)StatusCodes.Success)
            {
                mSettingsService.SetSetting(Settings.protection_status.ToString(), true);
                UpdateCameraMonitoring();
            }
            return result;
        }

        public ServiceResult StopProtection()
        {
            var result = mDnsRequestHandler.Stop();
            mSettingsService.SetSetting(Settings.protection_status.ToString(), false);
            UpdateCameraMonitoring();
            return result;
        }

        public async Task<ServiceResult> StartTrial()
        {
            var userId = SignedInUserId();
            return Report(userId == null ? NotSignedIn() : await mAccountService.StartTrial(userId));
        }

        /// <summary>
        /// Signs in, then activates this device for the signed-in user.
        /// </summary>
        public async Task<ServiceResult> Activate(string email, string password)
        {
            var login = await mAccountService.Login(email, password);
            if (login.StatusCode != (int)StatusCodes.Success)
            {
                return Report(login);
            }

            var userId = SignedInUserId();
            return Report(userId == null ? NotSignedIn() : await mAccountService.Activate(userId, email, password));
        }

        public async Task<ServiceResult> Deactivate()
        {
            var userId = SignedInUserId();
            return Report(userId == null ? NotSignedIn() : await mAccountService.Deactivate(userId));
        }

        public async Task<ServiceResult> ChangePassword(string email, string currentPassword, string newPassword)
        {
            return Report(await mAccountService.ChangePassword(email, currentPassword, newPassword));
        }

        public StatisticsMetadata GetCurrentStatistics()
        {
            return mWSDatabaseService.GetCurrentStatistics();
        }

        public List<StatisticsMetadata> GetStatistics()
        {
            return mWSDatabaseService.GetStatistics();
        }

        /// <summary>
        /// Stores one setting by its <see cref="Settings"/> name; protection, camera and start with
        /// Windows follow theirs at once.
        /// </summary>
        public ServiceResult SetSettings(string name, object value)
        {
            if (!Enum.TryParse(name, out Settings setting))
            {
                return new ServiceResult((int)StatusCodes.Error, $"Unknown setting '{name}'");
            }

            if (setting == Settings.protection_status)
            {
                return Convert.ToBoolean(value) ? StartProtection() : StopProtection();
            }

            if (setting == Settings.auto_start_at_startup && !SetAutoStart(Convert.ToBoolean(value)))
            {
                return new ServiceResult((int)StatusCodes.Error, "Start with Windows could not be changed");
            }

            mSettingsService.SetSetting(name, value);
            if (setting == Settings.camera_status)
            {
                UpdateCameraMonitoring();
            }
            return new ServiceResult();
        }

        public SettingsMetadata GetSettings()
        {
            return mSettingsService.GetSettings();
        }

        public AccountMetadata GetAccountInfo()
        {
            return mSettingsService.GetSettings().Account;
        }

        public List<CameraAccessEntry> GetCameraAccessHistory()
        {
            return mWSDatabaseService.GetCameraAccessHistory();
        }

        /// <summary>
        /// Camera monitoring runs while protection and the camera setting are both on.
        /// </summary>
        private void UpdateCameraMonitoring()
        {
            lock (mCameraLock)
            {
                var on = mSettingsService.GetSettingBool(Settings.protection_status.ToString()) && mSettingsService.GetSettingBool(Settings.camera_status.ToString());
                if (on == mCameraMonitoring)
                {
                    return;
                }

                mCameraMonitoring = on;
                if (on)
                {
                    mCameraService.StartMonitoring();
                }
                else
                {
                    mCameraService.StopMonitoring();
                }
            }
        }

        /// <summary>
        /// Writes or deletes the client's value under the machine's Run key (the service runs as
        /// LocalSystem; the client lies beside it); false when that failed.
        /// </summary>
        private static bool SetAutoStart(bool on)
        {
            try
            {
                using (var run = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                {
                    if (on)
                    {
                        run.SetValue("wsDnsClient", $"\"{Path.Combine(Configuration.CurrentDirectory, "wsDnsClient.exe")}\" -minimize");
                    }
                    else
                    {
                        run.DeleteValue("wsDnsClient", false);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("WSClientService", $"Start with Windows: {ex.Message}");
                return false;
            }
        }

        private void OnCameraAccess(string path)
        {
            mWSDatabaseService.SaveCameraAccessEntry(Path.GetFileNameWithoutExtension(path), path);
            Notify(c => c.NotifyOnCameraAccess(new ProcessMetadata { Path = path }));
        }

        /// <summary>
        /// The user id of the account kept by the last account update; null when none is signed in.
        /// </summary>
        private string SignedInUserId()
        {
            return mSettingsService.GetSettings().Account?.User?.UserId;
        }

        private static ServiceResult NotSignedIn()
        {
            return new ServiceResult((int)StatusCodes.AccountNotFound, "No account is signed in");
        }

        /// <summary>
        /// A failed result also reaches every client as an error.
        /// </summary>
        private ServiceResult Report(ServiceResult result)
        {
            if (result.StatusCode != (int)StatusCodes.Success)
            {
                Notify(c => c.NotifyOnError(result));
            }
            return result;
        }

        /// <summary>
        /// Calls every client on another thread, chained so the calls keep the order they were
        /// raised in, since a call back to a client from the thread of that client's own pending
        /// operation would wait on the operation.
        /// </summary>
        private void Notify(Action<IWSDnfClientCallback> notify)
        {
            lock (mClients)
            {
                mDelivery = mDelivery.ContinueWith(_ => Deliver(notify), TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Calls every client; one that fails or whose channel is no longer open is dropped.
        /// </summary>
        private void Deliver(Action<IWSDnfClientCallback> notify)
        {
            IWSDnfClientCallback[] clients;
            lock (mClients)
            {
                clients = mClients.ToArray();
            }

            foreach (var client in clients)
            {
                try
                {
                    if (client is ICommunicationObject channel && channel.State != CommunicationState.Opened)
                    {
                        throw new CommunicationObjectAbortedException("The client is gone");
                    }
                    notify(client);
                }
                catch (Exception ex)
                {
                    Logger.Error("WSClientService", $"Client dropped: {ex.Message}");
                    lock (mClients)
                    {
                        mClients.Remove(client);
                    }
                }
            }
        }
    }
}
