namespace Common.Data
{
    /// <summary>
    /// Enum wrapper class for subscription type.
    /// </summary>
    public enum SubscriptionType
    {
        /// <summary>
        /// Subscription type none.
        /// </summary>
        None = 0,

        /// <summary>
        /// Trial subscription type.
        /// </summary>
        Trial = 1,

        /// <summary>
        /// Paid subscription type.
        /// </summary>
        Paid = 2,

        /// <summary>
        /// Expired subscription type.
        /// </summary>
        Expired = 3,

        /// <summary>
        /// Subscription type not known yet.
        /// </summary>
        Unknown = 4,

        /// <summary>
        /// Free subscription type.
        /// </summary>
        Free = 5,

        /// <summary>
        /// Standard subscription type.
        /// </summary>
        Standard = 6,

        /// <summary>
        /// Premium subscription type.
        /// </summary>
        Premium = 7
    }
}
