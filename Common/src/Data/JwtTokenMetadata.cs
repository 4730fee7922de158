namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling the tokens of the signed-in account.
    /// </summary>
    public class JwtTokenMetadata
    {
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets when the access token expires, in unix seconds.
        /// </summary>
        public long ExpiresAt { get; set; }
    }
}
