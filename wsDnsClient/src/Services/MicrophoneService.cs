using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace wsDnsClient.Services
{
    /// <summary>
    /// Reports per-process start and stop of capture sessions as (pid, executable path) through
    /// OnActiveEvent and OnInactiveEvent.
    /// </summary>
    public class MicrophoneService : IMicrophoneService, IDisposable
    {
        // Track disposed state
        private bool disposed = false;

        // Used for tracking current awareness state
        private bool monitoring = false;

        // Needed since NAudio doesn't have a way to get Processes' from a session
        private readonly Dictionary<string, MMDevice> monitoredDevices = new Dictionary<string, MMDevice>();

        // Devices can get added and removed causing new session objects,
        // keep track of our sessions so we can appropriately dispose of them
        private readonly List<MyAudioSessionEventsHandler> audioSessionEventHandlers = new List<MyAudioSessionEventsHandler>();

        // We recommend using the same instance for the whole application
        // to avoid memory leaks with NAudio's underlying COM
        private MMDeviceEnumerator deviceEnumerator;

        // Used to monitor the addition/removal of audio devices
        private MyIMMNotificationClient notificationClient;

        // Events to send back information to user or change activeness
        // The args are the process pid and the process executable path
        public event MicrophoneEventHandler OnActiveEvent;
        public event MicrophoneEventHandler OnInactiveEvent;

        public MicrophoneService()
        {
        }

        public void Start()
        {
            // Ignore subsequent start calls
            if (monitoring)
            {
                return;
            }

            try
            {
                notificationClient = new MyIMMNotificationClient();
                notificationClient.OnDeviceAddedEvent += OnDeviceAdded;
                notificationClient.OnDeviceRemovedEvent += OnDeviceRemoved;
                notificationClient.OnDeviceStateChangedEvent += OnDeviceStateChanged;
                deviceEnumerator = new MMDeviceEnumerator();
                deviceEnumerator.RegisterEndpointNotificationCallback(notificationClient);
                // Set right after registering so the catch knows whether there is a callback to
                // unregister.
                monitoring = true;

                // Get all devices and subscribe to audio session events
                MMDeviceCollection devices = deviceEnumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.All);

                for (int i = 0, l = devices.Count; i < l; ++i)
                {
                    MMDevice device = devices[i];

                    // Use a simple wrapper method to setup any devices already active on startup
                    OnDeviceAdded(device.ID, device);
                }
            }
            catch
            {
                if(true == monitoring)
                {
                    deviceEnumerator.UnregisterEndpointNotificationCallback(notificationClient);
                    monitoring = false;
                }
                deviceEnumerator?.Dispose();
                deviceEnumerator = null;
                notificationClient = null;
            }
        }

        public void Stop()
        {
            try
            {
                // Ignore subsequent stop calls
                if (!monitoring)
                {
                    return;
                }

                // Unsubscribe from event emitter to things don't happen after stopping
                notificationClient.OnDeviceAddedEvent -= OnDeviceAdded;
                notificationClient.OnDeviceRemovedEvent -= OnDeviceRemoved;
                notificationClient.OnDeviceStateChangedEvent -= OnDeviceStateChanged;

                // Unregister as last step to avoid losing references associated with events
                deviceEnumerator.UnregisterEndpointNotificationCallback(notificationClient);

                // Cleanup all monitored devices first, which ends their session-created
                // notifications, then all session handlers. Session callbacks add and remove
                // handlers on other threads, so the list is taken and cleared under its lock.
                foreach (MMDevice device in monitoredDevices.Values)
                {
                    device.Dispose();
                }
                List<MyAudioSessionEventsHandler> handlers;
                lock (audioSessionEventHandlers)
                {
                    handlers = audioSessionEventHandlers.ToList();
                    audioSessionEventHandlers.Clear();
                }
                for (int i = 0; i < handlers.Count; i++)
                {
                    MyAudioSessionEventsHandler session = handlers[i];
                    session.OnSessionActive -= OnSessionActivated;
                    session.OnSessionInactive -= OnSessionDeactivated;
                    session.OnSessionHandlerDisposing -= OnSessionDisposing;
                    session.Dispose();
                }
                monitoredDevices.Clear();

                // Cleanup
                deviceEnumerator.Dispose();
                deviceEnumerator = null;
                notificationClient = null;
            }
            catch
            {
                //ignore
            }
            // Reset outside the try so a failed cleanup still lets a later Start rebuild
            // everything.
            monitoring = false;
        }

        public bool IsMonitoring()
        {
            return monitoring;
        }

        // Simple wrapper to get device before passing to main method
        private void OnDeviceAdded(string deviceId)
        {
            // A device whose lookup fails is silently not monitored.
            try
            {
                OnDeviceAdded(deviceId, deviceEnumerator.GetDevice(deviceId));
            }
            catch
            {
            }

        }

        // Need to catch all active sessions and listen for new ones in the future
        private void OnDeviceAdded(string deviceId, MMDevice device)
        {
            try
            {
                AudioSessionManager sessionManager = device.AudioSessionManager;

                // Save that the device has been added for future cleanup
                monitoredDevices.Add(deviceId, device);

                // Get existing session pids and watch for new ones
                sessionManager.OnSessionCreated += OnSessionCreated;
                SessionCollection sessions = sessionManager.Sessions;
                for (int i = 0, l = sessions.Count; i < l; ++i)
                {
                    AudioSessionControl session = sessions[i];

                    // Setup event handlers to monitor state changes
                    MyAudioSessionEventsHandler eventHandler = new MyAudioSessionEventsHandler(session);
                    eventHandler.OnSessionActive += OnSessionActivated;
                    eventHandler.OnSessionInactive += OnSessionDeactivated;
                    eventHandler.OnSessionHandlerDisposing += OnSessionDisposing;

                    // Keep track of session handlers to be appropriately cleaned up
                    lock (audioSessionEventHandlers)
                    {
                        audioSessionEventHandlers.Add(eventHandler);
                    }

                    // Ignore any session state change events that don't encompass it actually
                    // being active on device add
                    if (session.State == NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateActive)
                    {
                        // A session already active at device add raises no state change, so
                        // activation is reported here.
                        OnSessionActivated(session);
                    }
                }
            }
            catch
            {
            }
        }

        // Clean up things if unplugged
        private void OnDeviceRemoved(string deviceId)
        {
            // It is already removed by the time this emits; disposing its object ends its
            // session-created notification
            if (monitoredDevices.TryGetValue(deviceId, out MMDevice device))
            {
                device.Dispose();
            }
            monitoredDevices.Remove(deviceId);
        }

        // The device object from before a state change reports no more sessions, so it is
        // released, and a device that is active again is set up anew
        private void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            OnDeviceRemoved(deviceId);
            if (newState == DeviceState.Active)
            {
                OnDeviceAdded(deviceId);
            }
        }

        // Setup new session monitors
        private void OnSessionCreated(object sender, IAudioSessionControl newSession)
        {
            // Wraps the raw COM session so it can be tracked like enumerated sessions.
            AudioSessionControl session = new AudioSessionControl(newSession);

            // Setup event handlers to monitor state changes
            MyAudioSessionEventsHandler eventHandler = new MyAudioSessionEventsHandler(session);
            eventHandler.OnSessionActive += OnSessionActivated;
            eventHandler.OnSessionInactive += OnSessionDeactivated;
            eventHandler.OnSessionHandlerDisposing += OnSessionDisposing;

            // Keep track of session handlers to be appropriately cleaned up
            lock (audioSessionEventHandlers)
            {
                audioSessionEventHandlers.Add(eventHandler);
            }

            // Ignore any session state change events that don't encompass it actually
            // being active on a session create
            if (session.State == NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateActive)
            {
                // Same as on device add: a session created already active raises no state change
                // of its own.
                OnSessionActivated(session);
            }
        }

        // Session is active
        private void OnSessionActivated(AudioSessionControl session)
        {
            uint processId = 0;
            string path = "";
            try
            {
                processId = session.GetProcessID;
                
                Process activeProcess = Process.GetProcessById((int)processId);
                // MainModule can throw for processes this one may not inspect; the pid is still
                // reported.
                path = activeProcess.MainModule.FileName;
            }
            catch
            {
                // Couldn't lookup process probably, ignore
            }
            finally
            {
                // Raised from finally so subscribers always hear of the activation; if the lookup
                // failed, path stays empty and the pid is 0 when GetProcessID itself threw.
                OnActiveEvent?.Invoke(processId,path);
            }
        }

        // Session is no longer active
        private void OnSessionDeactivated(AudioSessionControl session)
        {
            uint processId = 0;
            string path = "";
            try
            {
                processId = session.GetProcessID;

                Process activeProcess = Process.GetProcessById((int)processId);
                path = activeProcess.MainModule.FileName;
            }
            catch
            {
                // Couldn't lookup process, ignore
            }
            finally
            {
                OnInactiveEvent?.Invoke(processId,path);
            }
        }

        // Stop listening for session state changes when disposing (device state changes, etc)
        private void OnSessionDisposing(MyAudioSessionEventsHandler sessionHandler)
        {
            // Keeps the list limited to live handlers; Stop detaches this first so its own loop is
            // not disturbed.
            lock (audioSessionEventHandlers)
            {
                audioSessionEventHandlers.Remove(sessionHandler);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless; Stop runs only once, on the first.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                Stop();
            }

            disposed = true;
        }

        // Forwards events from NAudio.CoreAudioApi.Interfaces.IMMNotificationClient
        private class MyIMMNotificationClient : IMMNotificationClient
        {
            public event OnDeviceAddedHandler OnDeviceAddedEvent;
            public event OnDeviceRemovedHandler OnDeviceRemovedEvent;
            public event OnDeviceStateChangedHandler OnDeviceStateChangedEvent;

            public delegate void OnDeviceAddedHandler(string deviceId);
            public delegate void OnDeviceRemovedHandler(string deviceId);
            public delegate void OnDeviceStateChangedHandler(string deviceId, DeviceState newState);

            public void OnDefaultDeviceChanged(DataFlow flow, Role role, [MarshalAs(UnmanagedType.LPWStr)] string defaultDeviceId) { }

            public void OnDeviceAdded([MarshalAs(UnmanagedType.LPWStr)] string pwstrDeviceId)
            {
                OnDeviceAddedEvent?.Invoke(pwstrDeviceId);
            }

            public void OnDeviceRemoved([MarshalAs(UnmanagedType.LPWStr)] string deviceId)
            {
                OnDeviceRemovedEvent?.Invoke(deviceId);
            }

            public void OnDeviceStateChanged([MarshalAs(UnmanagedType.LPWStr)] string deviceId, [MarshalAs(UnmanagedType.I4)] DeviceState newState)
            {
                OnDeviceStateChangedEvent?.Invoke(deviceId, newState);
            }

            public void OnPropertyValueChanged([MarshalAs(UnmanagedType.LPWStr)] string pwstrDeviceId, PropertyKey key) { }
        }

        // Forwards events from NAudio.CoreAudioApi.Interfaces.IAudioSessionEventsHandler
        private class MyAudioSessionEventsHandler : IAudioSessionEventsHandler, IDisposable
        {
            // Track disposed state
            private bool disposed = false;

            public delegate void OnSessionInactiveHandler(AudioSessionControl session);
            public delegate void OnSessionActiveHandler(AudioSessionControl session);
            public delegate void OnSessionHandlerDisposingHandler(MyAudioSessionEventsHandler session);

            // Used by IAudioSessionEventsHandler
            private readonly AudioSessionControl eventSession;
            public event OnSessionActiveHandler OnSessionActive;
            public event OnSessionActiveHandler OnSessionInactive;
            public event OnSessionHandlerDisposingHandler OnSessionHandlerDisposing;

            public MyAudioSessionEventsHandler(AudioSessionControl eventSession)
            {
                this.eventSession = eventSession;
                // From here on this handler receives the session's state and disconnect events.
                eventSession.RegisterEventClient(this);
            }

            public void OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex) { }

            public void OnDisplayNameChanged(string displayName) { }

            public void OnGroupingParamChanged(ref Guid groupingId) { }

            public void OnIconPathChanged(string iconPath) { }

            /// <summary>
            /// A disconnected session will report nothing more, so the handler disposes and lets
            /// the owner drop it.
            /// </summary>
            public void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason)
            {

                Dispose();
            }

            public void OnStateChanged(AudioSessionState state)
            {
                switch (state)
                {
                    case AudioSessionState.AudioSessionStateActive:
                        OnSessionActive?.Invoke(eventSession);
                        break;
                    case AudioSessionState.AudioSessionStateInactive:
                        OnSessionInactive?.Invoke(eventSession);
                        break;
                    case AudioSessionState.AudioSessionStateExpired:
                        // An expired session is finished, so the handler is released like on
                        // disconnect.
                        Dispose();
                        break;
                }
            }

            public void OnVolumeChanged(float volume, bool isMuted) { }

            /// <summary>
            /// Tells the owner first, before the disposed check, so this fires on every call;
            /// List.Remove of an absent handler does nothing.
            /// </summary>
            public void Dispose()
            {
                OnSessionHandlerDisposing?.Invoke(this);
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    eventSession.Dispose();
                }

                disposed = true;
            }
        }
    }
}
