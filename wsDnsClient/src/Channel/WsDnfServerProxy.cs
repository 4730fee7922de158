using Common.Contract;
using Common.Data;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.ServiceModel;
using System.Threading.Tasks;

namespace wsDnsClient.Channel
{
    public class WsDnfServerProxy : IWSDnfServer
    {
        /// <summary>
        /// The same callback object is reused each time CreateChannel rebuilds the channel, so
        /// handlers attached to its events stay subscribed across reconnections.
        /// </summary>
        WSDnfClientCallback mCallback;
        ChannelFactory<IWSDnfServer> mChannelFactory;
        IWSDnfServer mWSDnfServerProxy;
        /// <summary>
        /// This is the only text callers see on failure: the original exception is dropped and not
        /// passed as an inner exception.
        /// </summary>
        string COMMUNICATION_ERROR = "An error occurred while performing this operation. Restart web shield service and try again.";

        public WsDnfServerProxy(WSDnfClientCallback callback)
        {
            mCallback = callback;
            CreateChannel();
        }

        /// <summary>
        /// A channel that is Faulted, Closed or not yet opened is replaced by a fresh one instead
        /// of reopened, since a faulted WCF channel cannot be reused; the old channel and factory
        /// are aborted first, so their pipe resources do not pile up.
        /// </summary>
        private void ValidateChannel()
        {
            if (((ICommunicationObject)mWSDnfServerProxy).State != CommunicationState.Opened)
            {
                ((ICommunicationObject)mWSDnfServerProxy).Abort();
                mChannelFactory.Abort();
                CreateChannel();
            }
        }

        private void CreateChannel()
        {
            try
            {
                // The callback is wrapped in an InstanceContext so that server calls on the
                // callback contract land on mCallback. The endpoint is a fixed local named-pipe
                // address using default binding settings.
                mChannelFactory = new DuplexChannelFactory<IWSDnfServer>(new InstanceContext(mCallback), new NetNamedPipeBinding(),
                         new EndpointAddress("net.pipe://localhost/webshield/wsdnfservice"));

                mWSDnfServerProxy = mChannelFactory.CreateChannel();
            }
            catch
            {
                // Any failure while building the factory or channel surfaces here, from the
                // constructor or from ValidateChannel, as the same generic CommunicationException.
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public bool Connect()
        {
            // ValidateChannel sits outside the try, so a CommunicationException from rebuilding
            // the channel escapes Connect instead of turning into false.
            ValidateChannel();

            try
            {
                // Any exception from the call, including a fault returned by the service, is
                // reported as false rather than thrown.
                return mWSDnfServerProxy.Connect();
            }
            catch
            {
                // server side is not initiated yet.
                return false;
            }
        }

        public Task<ServiceResult> StartProtection()
        {
            ValidateChannel();
            try
            {
                // The task is returned without await, so the catch only sees exceptions thrown
                // before the task is handed back. Failures completing later reach the caller
                // through the task unchanged; StopProtection behaves the same way.
                return mWSDnfServerProxy.StartProtection();
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public Task<ServiceResult> StopProtection()
        {
            ValidateChannel();
            try
            {
                return mWSDnfServerProxy.StopProtection();
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public StatisticsMetadata GetCurrentStatistics()
        {
            // ValidateChannel does not test the replacement channel, so an unreachable service
            // shows up in the forwarded call and is wrapped by the catch below.
            ValidateChannel();
            try
            {
                return mWSDnfServerProxy.GetCurrentStatistics();

            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public List<StatisticsMetadata> GetStatistics()
        {
            ValidateChannel();
            try
            {
                return mWSDnfServerProxy.GetStatistics();

            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public SettingsMetadata GetSettings()
        {
            ValidateChannel();
            try
            {
                return mWSDnfServerProxy.GetSettings();

            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public AccountMetadata GetAccountInfo()
        {
            ValidateChannel();
            try
            {
                return mWSDnfServerProxy.GetAccountInfo();
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public ServiceResult SetSettings(string name, object value)
        {
            ValidateChannel();
            try
            {
                return mWSDnfServerProxy.SetSettings(name, value);
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public async Task<ServiceResult> StartTrial()
        {
            ValidateChannel();
            try
            {
                // Because this call is awaited, failures that complete the task later are also
                // caught and converted. Activate, Deactivate and ChangePassword follow the same
                // pattern.
                return await mWSDnfServerProxy.StartTrial();
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public async Task<ServiceResult> Activate(string email, string password)
        {
            ValidateChannel();
            try
            {
                return await mWSDnfServerProxy.Activate(email, password);
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public async Task<ServiceResult> Deactivate()
        {
            ValidateChannel();
            try
            {
                return await mWSDnfServerProxy.Deactivate();
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public async Task<ServiceResult> ChangePassword(string email, string password, string newPassword)
        {
            ValidateChannel();
            try
            {
                return await mWSDnfServerProxy.ChangePassword(email, password, newPassword);
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public void UpdateThreats()
        {
            ValidateChannel();
            try
            {
                // The call has no result, so the caller learns of completion only through later
                // calls or callback events, if the service sends any.
                mWSDnfServerProxy.UpdateThreats();
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public bool IsThreatUpdateAvailable()
        {
            ValidateChannel();
            try
            {
                return mWSDnfServerProxy.IsThreatUpdateAvailable();
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }

        public List<CameraAccessEntry> GetCameraAccessHistory()
        {
            ValidateChannel();
            try
            {
                return mWSDnfServerProxy.GetCameraAccessHistory();
            }
            catch
            {
                throw new CommunicationException(COMMUNICATION_ERROR);
            }
        }
    }
}
