namespace Common.Data
{
    /// <summary>
    /// Status code for handling API result codes.
    /// </summary>
    public enum StatusCodes
    {
        /// <summary>
        /// The status result is success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The status result is error.
        /// </summary>
        Error = -1,

        /// <summary>
        /// Error while fetching account metadata.
        /// </summary>
        FetchAccountErr = 10,

        /// <summary>
        /// Error status code for account not found.
        /// </summary>
        AccountNotFound = 11,

        /// <summary>
        /// Error occured at account trial.
        /// </summary>
        StartTrialErr = 20,

        /// <summary>
        /// Failed while creating account trial.
        /// </summary>
        StartTrialFailed = 21,

        /// <summary>
        /// Failed status code for registering the account.
        /// </summary>
        RegisterFailed = 30,

        /// <summary>
        ///  Failed status code for activating the account.
        /// </summary>
        ActivateFailed = 40,

        /// <summary>
        /// Failed status code for creating subscription plan.
        /// </summary>
        CreatePlanErr = 50,

        /// <summary>
        /// Failed status code for fetching the subscription plan.
        /// </summary>
        PlanErr = 51,

        /// <summary>
        /// Failed status code for creating product.
        /// </summary>
        CreateProductErr = 60,

        /// <summary>
        /// Failed status code for fetching product.
        /// </summary>
        ProductErr = 61
    }
}
