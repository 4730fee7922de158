namespace Common.Utilities
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Installs, queries and stops Windows services and drivers through the service control manager
    /// (advapi32).
    /// </summary>
    public static class ServiceController
    {
        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        private const uint SERVICE_CONTROL_STOP = 0x00000001;
        private const uint SERVICE_STOPPED = 0x00000001;
        private const uint SERVICE_RUNNING = 0x00000004;
        private const int ERROR_SERVICE_ALREADY_RUNNING = 1056;

        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, uint desiredAccess, SERVICE_TYPE serviceType, START_TYPE startType, SERVICE_ERROR errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartService(IntPtr service, uint numServiceArgs, string[] serviceArgVectors);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ControlService(IntPtr service, uint control, ref SERVICE_STATUS status);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatus(IntPtr service, ref SERVICE_STATUS status);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Installs the driver &lt;name&gt;.sys that lies beside the program as a file system driver
        /// started on demand, unless it is installed already, and starts it.
        /// </summary>
        /// <param name="name">The driver's service name.</param>
        /// <returns>True when the driver is running.</returns>
        public static bool InstallCameraDriver(string name)
        {
            return WithManager(manager =>
            {
                var service = OpenService(manager, name, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                {
                    var binaryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".sys");
                    service = CreateService(manager, name, name, SERVICE_ALL_ACCESS, SERVICE_TYPE.SERVICE_FILE_SYSTEM_DRIVER, START_TYPE.SERVICE_START_MANUAL, SERVICE_ERROR.NORMAL, binaryPath, null, IntPtr.Zero, null, null, null);
                    if (service == IntPtr.Zero)
                    {
                        return false;
                    }
                }

                try
                {
                    return StartService(service, 0, null) || Marshal.GetLastWin32Error() == ERROR_SERVICE_ALREADY_RUNNING;
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            });
        }

        /// <summary>
        /// Whether a driver or service of this name is installed.
        /// </summary>
        /// <param name="name">The service name.</param>
        /// <returns>True when installed.</returns>
        public static bool IsDriverInstalled(string name)
        {
            return WithService(name, service => true);
        }

        /// <summary>
        /// Whether the service is running.
        /// </summary>
        /// <param name="name">The service name.</param>
        /// <param name="isDriver">True for a driver; both are queried the same way.</param>
        /// <returns>True when running.</returns>
        public static bool IsServiceRunning(string name, bool isDriver)
        {
            return WithService(name, service =>
            {
                var status = new SERVICE_STATUS();
                return QueryServiceStatus(service, ref status) && status.dwCurrentState == SERVICE_RUNNING;
            });
        }

        /// <summary>
        /// Stops the service and waits until it has stopped.
        /// </summary>
        /// <param name="name">The service name.</param>
        /// <param name="timeoutSeconds">How long to wait at the most.</param>
        /// <returns>True when it stopped in time.</returns>
        public static bool StopService(string name, int timeoutSeconds)
        {
            return WithService(name, service =>
            {
                var status = new SERVICE_STATUS();
                ControlService(service, SERVICE_CONTROL_STOP, ref status);
                var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
                while (QueryServiceStatus(service, ref status) && status.dwCurrentState != SERVICE_STOPPED)
                {
                    if (DateTime.UtcNow > deadline)
                    {
                        return false;
                    }
                    Thread.Sleep(250);
                }
                return status.dwCurrentState == SERVICE_STOPPED;
            });
        }

        private static bool WithService(string name, Func<IntPtr, bool> action)
        {
            return WithManager(manager =>
            {
                var service = OpenService(manager, name, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                {
                    return false;
                }

                try
                {
                    return action(service);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            });
        }

        private static bool WithManager(Func<IntPtr, bool> action)
        {
            var manager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (manager == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                return action(manager);
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }
    }
}
