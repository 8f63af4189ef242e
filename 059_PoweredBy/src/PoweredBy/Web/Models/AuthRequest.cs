namespace PoweredBy.Web.Models
{
    /// <summary>
    /// Authentication Request.
    /// </summary>
    public class AuthRequest
    {
        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        public string LastName { get; set; }
    }
}
