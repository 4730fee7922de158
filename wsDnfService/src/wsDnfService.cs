using System.ServiceProcess;
using Common;
using Common.Data;
using wsDnfService.Services;
using wsDnfService.Services.Protection;

namespace wsDnfService
{
    /// <summary>
    /// The Windows service: builds the container, opens the pipe host, starts the watchdog and
    /// resumes protection when the stored setting says it was on.
    /// </summary>
    public class wsDnfService : ServiceBase
    {
        /// <summary>
        /// The container every part is resolved from; WSDnfServer reads it when WCF creates it.
        /// </summary>
        public static IDIContainer mContainer;

        public wsDnfService()
        {
            ServiceName = "wsDnfService";
        }

        public static void Main()
        {
            ServiceBase.Run(new wsDnfService());
        }

        /// <summary>
        /// Registers every service as a singleton, so all of them share one state.
        /// </summary>
        public static IDIContainer BuildContainer()
        {
            var container = new DIContainer();
            container.RegisterSingleton<IWSDatabaseService, WSDatabaseService>();
            container.RegisterSingleton<IStoreDatabaseService, StoreDatabaseService>();
            container.RegisterSingleton<ISettingsService, SettingsService>();
            container.RegisterSingleton<IJwtTokenService, JwtTokenService>();
            container.RegisterSingleton<IAccountService, AccountService>();
            container.RegisterSingleton<IUpdateService, UpdateService>();
            container.RegisterSingleton<IWatchdogService, WatchdogService>();
            container.RegisterSingleton<ICameraService, CameraService>();
            container.RegisterSingleton<DnsRequestHandler, DnsRequestHandler>();
            container.RegisterSingleton<IWSClientService, WSClientService>();
            container.RegisterSingleton<IWSDnfServiceHostService, WSDnfServiceHostService>();
            return container;
        }

        protected override void OnStart(string[] args)
        {
            StartServices();
        }

        protected override void OnStop()
        {
            StopServices();
        }

        /// <summary>
        /// What OnStart does; the container is built here unless it already is.
        /// </summary>
        public void StartServices()
        {
            if (mContainer == null)
            {
                mContainer = BuildContainer();
            }

            mContainer.GetService<IWSDatabaseService>().Initialize();
            var store = mContainer.GetService<IStoreDatabaseService>();
            store.Initialize();
            store.LoadDefinitions();

            var clientService = mContainer.GetService<IWSClientService>();
            mContainer.GetService<IWSDnfServiceHostService>().Start();
            mContainer.GetService<IWatchdogService>().Start();

            if (mContainer.GetService<ISettingsService>().GetSettingBool(Settings.protection_status.ToString()))
            {
                var result = clientService.StartProtection();
                Logger.Debug("wsDnfService", $"Protection resumed: {(result.StatusCode == (int)StatusCodes.Success ? "on" : result.Error)}");
            }
            Logger.Debug("wsDnfService", "Service started");
        }

        /// <summary>
        /// What OnStop does: the host, protection and the engine stop; the statistics are saved.
        /// </summary>
        public void StopServices()
        {
            mContainer.GetService<IWSDnfServiceHostService>().Stop();
            mContainer.GetService<ICameraService>().StopMonitoring();
            mContainer.GetService<DnsRequestHandler>().Shutdown();
            mContainer.GetService<IWSDatabaseService>().SaveStatistics();
            Logger.Debug("wsDnfService", "Service stopped");
        }
    }
}
