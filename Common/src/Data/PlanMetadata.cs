namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling the subscription plan of an account.
    /// </summary>
    public class PlanMetadata
    {
        /// <summary>
        /// Gets or sets the plan length in days.
        /// </summary>
        public int PlanLength { get; set; }

        /// <summary>
        /// Gets or sets the plan description.
        /// </summary>
        public string PlanDescription { get; set; }
    }
}
