namespace Common.Contract
{
    using System.ServiceModel;

    using Common.Data;

    /// <summary>
    /// Interface class for handling IWSDnfClientCallback.
    /// </summary>
    public interface IWSDnfClientCallback
    {
        /// <summary>
        /// Notify subscriber for account state changed.
        /// </summary>
        /// <param name="accountMetadata">The user account object.</param>
        [OperationContract]
        void NotifyOnAccountStateChanged(AccountMetadata accountMetadata);

        /// <summary>
        /// Notify subscribers that microphone access has been queried from unknown processes.
        /// </summary>
        /// <param name="data">List of unknown processes.</param>
        [OperationContract]
        void NotifyOnMicrophoneAcccess(ProcessMetadata data);

        /// <summary>
        /// Notify subscribers that camera access has been queried from unknown processes.
        /// </summary>
        /// <param name="data">List of unknown proccess.</param>
        [OperationContract]
        void NotifyOnCameraAccess(ProcessMetadata data);

        /// <summary>
        /// Notify subscribers for statistics data.
        /// </summary>
        /// <param name="data">DNF statistics object.</param>
        [OperationContract]
        void NotifyOnStatisticsData(StatisticsMetadata data);

        /// <summary>
        /// Notify subscribers for threat update changed.
        /// </summary>
        /// <param name="data"><see cref="ThreatUpdateEventChangedArgs"/>.</param>
        [OperationContract]
        void NotifyOnThreatUpdateProgressChanged(ThreatUpdateEventChangedArgs data);

        /// <summary>
        /// Notify subscribers for error.
        /// </summary>
        /// <param name="error">Error text.</param>
        [OperationContract]
        void NotifyOnError(ServiceResult error);
    }
}
