using System.Web;

namespace PoweredBy.Web.Models
{
    /// <summary>
    /// Authentication Response.
    /// </summary>
    public class AuthResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether is authenticated.
        /// </summary>
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Gets or sets the status message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the Login.
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Gets or sets the cookie with the token if authentication successful.
        /// </summary>
        public HttpCookie Cookies { get; set; }
    }
}
