namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling the account state.
    /// </summary>
    public class AccountMetadata
    {
        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        public UserMetadata User { get; set; }

        /// <summary>
        /// Gets or sets the subscription.
        /// </summary>
        public SubscriptionMetadata Subscription { get; set; }

        /// <summary>
        /// Gets or sets the plan.
        /// </summary>
        public PlanMetadata Plan { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this device is activated.
        /// </summary>
        public bool IsDeviceActivated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the account is active.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
