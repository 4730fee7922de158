namespace Common.Data
{
    /// <summary>
    /// Class responsible for handling the signed-in user of an account.
    /// </summary>
    public class UserMetadata
    {
        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        public string Email { get; set; }
    }
}
