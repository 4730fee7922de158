/*
 * Serves the named-pipe contract IWSDnfServer. Every operation passes straight through to
 * IWSClientService, which is resolved once from the static container when WCF constructs the
 * server. The InstanceContextMode.Single setting means one instance serves all clients for the
 * life of the host. The container therefore has to be built before the host opens; StartServices
 * builds it before starting the host.
 */
using Common.Contract;
using Common.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel;

namespace wsDnfService
{
    /// <summary>
    /// WCF creates this single instance with the parameterless constructor, so its dependencies
    /// cannot be injected and are read from the container instead.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WSDnfServer : IWSDnfServer
    {
        private readonly IWSClientService mWSClientService;

        public WSDnfServer()
        {
            // If the container has not been built yet, this throws when WCF creates the instance.
            mWSClientService = wsDnfService.mContainer.GetService<IWSClientService>();
        }

        public bool Connect()
        {
            return mWSClientService.Connect();
        }

        public async Task<ServiceResult> StartProtection()
        {
            // The synchronous client-service call runs on a pool thread, and the operation is
            // exposed as a task.
            return await Task.Run(() =>
            {
                return mWSClientService.StartProtection();
            });
        }

        public async Task<ServiceResult> StopProtection()
        {
            return await Task.Run(() =>
            {
                return mWSClientService.StopProtection();
            });
        }
        public StatisticsMetadata GetCurrentStatistics()
        {
            return mWSClientService.GetCurrentStatistics();
        }
        public List<StatisticsMetadata> GetStatistics()
        {
            return mWSClientService.GetStatistics();
        }
        public ServiceResult SetSettings(string name, object value)
        {
            return mWSClientService.SetSettings(name, value);
        }
        public SettingsMetadata GetSettings()
        {
            return mWSClientService.GetSettings();
        }
        public AccountMetadata GetAccountInfo()
        {
            return mWSClientService.GetAccountInfo();
        }
        /// <summary>
        /// These client-service methods already return tasks, so they are awaited directly without
        /// Task.Run.
        /// </summary>
        public async Task<ServiceResult> StartTrial()
        {
            return await mWSClientService.StartTrial();
        }
        public async Task<ServiceResult> Activate(string email, string password)
        {
            return await mWSClientService.Activate(email, password);
        }
        public async Task<ServiceResult> Deactivate()
        {
            return await mWSClientService.Deactivate();
        }
        public async Task<ServiceResult> ChangePassword(string email, string currentPassword, string newPassword)
        {
            return await mWSClientService.ChangePassword(email, currentPassword, newPassword);
        }
        public void UpdateThreats()
        {
            mWSClientService.UpdateThreats();
        }
        public bool IsThreatUpdateAvailable()
        {
            return mWSClientService.IsThreatUpdateAvailable();
        }
        public List<CameraAccessEntry> GetCameraAccessHistory()
        {
            return mWSClientService.GetCameraAccessHistory();
        }
    }
}
