namespace Common.Data
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class responsible for handling the result of a service operation.
    /// </summary>
    [KnownType(typeof(ApiResult))]
    public class ServiceResult
    {
        /// <summary>
        /// Gets or sets the status code; <see cref="StatusCodes.Success"/> (0) means success.
        /// </summary>
        public int StatusCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        public string Error
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceResult"/> class as a success.
        /// </summary>
        public ServiceResult()
        {
            StatusCode = (int)StatusCodes.Success;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceResult"/> class.
        /// </summary>
        /// <param name="status">Status code.</param>
        /// <param name="error">The error text.</param>
        public ServiceResult(int status, string error)
        {
            StatusCode = status;
            Error = error;
        }
    }
}
