/*
 * Hosts WSDnfServer on a local named pipe that uses transport security with encryption and
 * signing. The idle timeout and the message-size limits are lifted. If the host faults, the
 * handler tears it down with Stop and builds a fresh one with Start.
 */
using System;
using System.ServiceModel;
using System.Net.Security;
using Common;
using Common.Contract;
using wsDnfService.Services;

namespace wsDnfService
{
    public class WSDnfServiceHostService : IWSDnfServiceHostService
    {
        private ServiceHost mServiceHost = null;

        public void Start()
        {
            // Each Start replaces the field with a new host. Closing the previous host is left to
            // Stop, which the Faulted handler calls first.
            mServiceHost = new ServiceHost(typeof(WSDnfServer));

            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            // With MaxValue, idle client sessions are never closed by the receive timeout.
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            // The buffer size and the message size are set to the same value, as buffered transfer
            // requires.
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;

            mServiceHost.AddServiceEndpoint(typeof(IWSDnfServer), binding, "net.pipe://localhost/webshield/wsdnfservice");
            try
            {
                mServiceHost.Faulted += Faulted;
                // A failed open faults the host, which Faulted rebuilds; when no rebuilt host is
                // open the failure reaches the caller, so the start fails instead of running on
                // without a pipe.
                mServiceHost.Open();
                Logger.Debug("WSDnfServiceHostService", "Host open at net.pipe://localhost/webshield/wsdnfservice");
            }
            catch (CommunicationObjectFaultedException)
            { if (mServiceHost.State != CommunicationState.Opened) throw; }
            catch (TimeoutException)
            { if (mServiceHost.State != CommunicationState.Opened) throw; }
        }

        public void Stop()
        {
            if (mServiceHost != null)
            {
                // Abort drops the host at once, without waiting for pending calls. Removing the
                // handler means this old host can no longer trigger a rebuild.
                mServiceHost.Abort();
                mServiceHost.Faulted -= Faulted;
            }
        }

        private void Faulted(object sender, EventArgs e)
        {
            try
            {
                // An exception from the rebuild is swallowed, so nothing escapes the event
                // handler.
                Stop();
                Start();
            }
            catch { }
        }
    }
}
