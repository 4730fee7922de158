namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling the subscription of an account.
    /// </summary>
    public class SubscriptionMetadata
    {
        /// <summary>
        /// Gets or sets the subscription status, the name of a <see cref="SubscriptionType"/>.
        /// </summary>
        public string SubscriptionStatus { get; set; }

        /// <summary>
        /// Gets or sets the end of the subscription in unix seconds.
        /// </summary>
        public ulong SubscriptionEnd { get; set; }
    }
}
