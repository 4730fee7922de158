/*
 * Runs the WPF app as a single instance. Main shows a splash screen and builds App, whose
 * constructor waits three seconds and then claims a named system mutex. A second instance shows a
 * message and shuts down, and OnStartup returns early for it. The first instance registers
 * services and view models in a LightInject container held in the static Container property, which
 * other classes use to resolve dialogs. It then shows the Dashboard window bound to the singleton
 * DashBoardViewModel.
 */
using LightInject;
using System;
using System.Threading;
using System.Windows;
using wsDnsClient.Channel;
using wsDnsClient.ViewModels;
using wsDnsClient.Views;

namespace wsDnsClient
{
    public partial class App : Application
    {
        /// <summary>
        /// Set only in OnStartup of the instance that owns the mutex, so it stays null in an
        /// instance that is shutting down.
        /// </summary>
        public static IServiceContainer Container { get; set; }

        private const string MutexName = @"##||WebShield||##";
        /// <summary>
        /// Kept in a field for the App's lifetime; createdNew is true only when this process
        /// created the mutex, and in that case this process also owns it.
        /// </summary>
        private readonly Mutex mMutex;
        private bool createdNew = false;

        public App()
        {
            Thread.Sleep(3000);
            mMutex = new Mutex(true, MutexName, out createdNew);

            if (!createdNew)
            {
                MessageBox.Show("An instance of web shield is already running");
                Application.Current.Shutdown(0);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            if (!createdNew)
            {
                return;
            }

            base.OnStartup(e);

            Container = new ServiceContainer();

            Container.RegisterSingleton<WSDnfClientCallback>();
            Container.RegisterSingleton<Services.ISettingsService, Services.SettingsService>();
            Container.RegisterSingleton<Services.IAccountService, Services.AccountService>();
            Container.RegisterSingleton<Services.IMicrophoneService, Services.MicrophoneService>();
            Container.RegisterSingleton<Services.IMicrophoneServiceHelper, Services.MicrophoneServiceHelper>();
            Container.RegisterSingleton<Common.Contract.IWSDnfServer, Channel.WsDnfServerProxy>();

            Container.RegisterSingleton(typeof(DashBoardViewModel));
            Container.RegisterSingleton(typeof(ProtectionViewModel));
            Container.RegisterSingleton(typeof(PrivacyViewModel));
            Container.RegisterSingleton(typeof(SettingsViewModel));
            Container.RegisterSingleton(typeof(AccountViewModel));
            Container.RegisterSingleton(typeof(AnalyticsViewModel));
            Container.RegisterSingleton(typeof(ManageWebsitesViewModel));

            // Transient, so each dialog gets a new view model with empty fields and, for
            // activation, its own event subscription.
            Container.RegisterTransient(typeof(ActivateViewModel));
            Container.RegisterTransient(typeof(ChangePasswordViewModel));

            //the main window
            var mainWindow = new Dashboard
            {
                DataContext = Container.GetInstance<DashBoardViewModel>()
            };

            mainWindow.Show();

            if (e.Args != null && e.Args.Length > 0)
            {
                // Only the first argument is checked, and it must match exactly; the window is
                // shown first and then sent to the tray.
                if(e.Args[0] == "-minimize")
                {
                    (mainWindow?.DataContext as DashBoardViewModel)?.CloseToTray();
                }                
            }

        }

        [STAThread]
        public static void Main()
        {
            var splashScreen = new SplashScreen("splashscreen.png");
            // Passing true makes the splash screen close itself once the application has finished
            // loading.
            splashScreen.Show(true);

            var application = new App();
            application.InitializeComponent();
            application.Run();
        }
    }
}
