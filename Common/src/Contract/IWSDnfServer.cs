namespace Common.Contract
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading.Tasks;

    using Common.Data;

    /// <summary>
    /// Interface class for handling IWSDnfServer.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IWSDnfClientCallback))]
    public interface IWSDnfServer
    {
        /// <summary>
        /// Initialize connection with server.
        /// </summary>
        /// <returns>Operation result.</returns>
        [OperationContract]
        bool Connect();

        /// <summary>
        /// Start protection.
        /// </summary>
        /// <returns>Task of service result operation.</returns>
        [OperationContract]
        Task<ServiceResult> StartProtection();

        /// <summary>
        /// Stop protection.
        /// </summary>
        /// <returns>Task of service result operation.</returns>
        [OperationContract]
        Task<ServiceResult> StopProtection();

        /// <summary>
        /// Subscribe account activation.
        /// </summary>
        /// <param name="email">The account email.</param>
        /// <param name="password">The account password.</param>
        /// <returns>The result service object.</returns>
        [OperationContract]
        Task<ServiceResult> Activate(string email, string password);

        /// <summary>
        /// Deactivate user account.
        /// </summary>
        /// <returns>Task of service result.</returns>
        [OperationContract]
        Task<ServiceResult> Deactivate();

        /// <summary>
        /// Starts the account trial period.
        /// </summary>
        /// <returns>Trial start and end date.</returns>
        [OperationContract]
        Task<ServiceResult> StartTrial();

        /// <summary>
        /// Get current satistics of protection.
        /// </summary>
        /// <returns>Statistics object.</returns>
        [OperationContract]
        StatisticsMetadata GetCurrentStatistics();

        /// <summary>
        /// Get all protection statistics.
        /// </summary>
        /// <returns>The statistics list metadata.</returns>
        [OperationContract]
        List<StatisticsMetadata> GetStatistics();

        /// <summary>
        /// Set settings data.
        /// </summary>
        /// <param name="name">The key name.</param>
        /// <param name="value">The key value.</param>
        /// <returns>Value of the result service.</returns>
        [OperationContract]
        ServiceResult SetSettings(string name, object value);

        /// <summary>
        /// Get settings object.
        /// </summary>
        /// <returns>The settings object.</returns>
        [OperationContract]
        SettingsMetadata GetSettings();

        /// <summary>
        /// Get current account information.
        /// </summary>
        /// <returns>The account object metadata.</returns>
        [OperationContract]
        AccountMetadata GetAccountInfo();

        /// <summary>
        /// Change account password.
        /// </summary>
        /// <param name="email">The account email.</param>
        /// <param name="currentPassword">The current password.</param>
        /// <param name="newPassword">The new password.</param>
        /// <returns>Task of service result.</returns>
        [OperationContract]
        Task<ServiceResult> ChangePassword(string email, string currentPassword, string newPassword);

        /// <summary>
        /// Update threat list.
        /// </summary>
        [OperationContract]
        void UpdateThreats();

        /// <summary>
        /// Is threat list update.
        /// </summary>
        /// <returns>Operation result.</returns>
        [OperationContract]
        bool IsThreatUpdateAvailable();

        /// <summary>
        /// Get all camera access history.
        /// </summary>
        /// <returns>List of camera access history.</returns>
        [OperationContract]
        List<CameraAccessEntry> GetCameraAccessHistory();
    }
}
