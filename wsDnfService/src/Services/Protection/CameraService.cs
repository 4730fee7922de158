/*
 * Watches camera access through a filter driver and passes each reported access on to subscribers
 * of OnCameraAccess. StartMonitoring installs the driver, creates the abort event and the driver
 * communication object, then runs MonitorCameraAccess on a dedicated thread and returns once that
 * thread is running. StopMonitoring sets the same abort event, joins the thread, detaches and
 * disposes the communication object, and then stops the driver service if it is running. Enabling
 * and disabling the system camera is a separate path through the camera engine.
 */
using System;
using System.Threading;
using Common;
using Common.Utilities;
using uint32_t = System.UInt32;

namespace wsDnfService.Services.Protection
{
    public class CameraService : ICameraService
    {
        public event Action<String> OnCameraAccess;

        private Thread mMonitorThread;
        private Native.SystemCameraEngine mSystemCameraEngine;
        private ManualResetEvent mAbortDriverWaitEvent;
        private CameraDriverCommunication mDriverCommunication;

        public CameraService()
        {   
            mSystemCameraEngine = new Native.SystemCameraEngine();
        }

        public void DisableSystemCamera()
        {
            mSystemCameraEngine.Disable();
        }

        public void EnableSystemCamera()
        {
            mSystemCameraEngine.Enable();
        }

        public void StartMonitoring()
        {
            try
            {
                // install driver
                if (!ServiceController.InstallCameraDriver("wsCam"))
                {
                    Logger.Error("StartMonitoring", "Failed to install wsCam driver");
                    return;
                }

                // Created unsignaled and handed to the monitoring call; StopMonitoring sets this
                // same instance, so it has to exist before the thread starts.
                mAbortDriverWaitEvent = new ManualResetEvent(false);
                mDriverCommunication = new CameraDriverCommunication();
                mDriverCommunication.OnCameraAccess += DriverCommunication_OnCameraAccess;

                // StartMonitoring blocks on WaitOne until the thread has set threadStarted, so the
                // using block disposes this event only after the thread has signaled it.
                using (var threadStarted = new AutoResetEvent(false))
                {
                    mMonitorThread = new Thread(() =>
                    {
                        try
                        {
                            Thread.BeginThreadAffinity();   // Stay on the same thread to ensure COM is properly cleared after exiting background monitoring thread
                            threadStarted.Set();
                            mDriverCommunication.MonitorCameraAccess(mAbortDriverWaitEvent);
                        }
                        finally
                        {
                            // This runs even when MonitorCameraAccess throws, so the thread never
                            // exits with affinity still held.
                            Thread.EndThreadAffinity();
                        }
                    });
                    mMonitorThread.Start();
                    threadStarted.WaitOne();
                }
            }
            catch (Exception exc)
            {
                // Any failure here, including one from the thread, is only logged, and the fields
                // may be only partly assigned; StopMonitoring checks each one for null.
                Logger.Error("StartMonitoring", exc.Message);
            }
        }

        private void DriverCommunication_OnCameraAccess(string obj)
        {
            // The string from the driver communication is passed on unchanged; with no subscribers
            // the call does nothing.
            OnCameraAccess?.Invoke(obj);
        }

        public void StopMonitoring()
        {
            try
            {
                // Signal first, then join: the thread must have finished with the event and the
                // communication object before they are closed and disposed. If monitoring never
                // started, these calls are skipped.
                mAbortDriverWaitEvent?.Set();
                mMonitorThread?.Join();

                mMonitorThread = null;
                mAbortDriverWaitEvent?.Close();

                if (mDriverCommunication != null)
                {
                    mDriverCommunication.OnCameraAccess -= DriverCommunication_OnCameraAccess;
                    mDriverCommunication.Dispose();
                }

                // The driver service is stopped only when it is both installed and running.
                if (ServiceController.IsDriverInstalled("wsCam") && ServiceController.IsServiceRunning("wsCam", true))
                {
                    ServiceController.StopService("wsCam", 30);
                }
            }
            catch (Exception exc)
            {
                Logger.Error("StopMonitoring", exc.Message + " " + exc.StackTrace);
            }
        }
    }
}
