namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling custom API result messages.
    /// </summary>
    public class ApiResult : ServiceResult
    {
        /// <summary>
        /// Gets or sets the api result object data.
        /// </summary>
        public object Data
        {
            // Carried as object through the service contract, so its runtime type decides whether
            // it can be serialized.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        public object MetadataObject
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiResult"/> class.
        /// </summary>
        public ApiResult()
            : base()
        {
        }

        /// <summary>
        /// Return success api result.
        /// </summary>
        /// <returns>API result.</returns>
        public static ApiResult Success()
        {
            // Leaves the status and error to the base constructor; StatusCodes.Success is 0 if a
            // caller needs to check for success.
            return new ApiResult();
        }

        /// <summary>
        /// Return failed api result.
        /// </summary>
        /// <param name="message">The result message.</param>
        /// <returns>API result.</returns>
        public static ApiResult Failed(string message)
        {
            return new ApiResult((int)StatusCodes.Error, message);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiResult"/> class.
        /// </summary>
        /// <param name="error">The error text.</param>
        public ApiResult(string error)
        {
            // Error is -1, so callers testing StatusCode against zero see this as a failure.
            StatusCode = (int)StatusCodes.Error;
            Error = error;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiResult"/> class.
        /// </summary>
        /// <param name="status">Status code.</param>
        /// <param name="error">The error text.</param>
        public ApiResult(int status, string error)
        {
            // Any integer is accepted, including values outside StatusCodes; clients that cast it
            // to the enum get an unnamed value.
            StatusCode = status;
            Error = error;
        }
    }
}
