/*
 * Credentials for a sign-in form, validated through localized attributes.
 */
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models
{
    public class LoginModel
    {
        /// <summary>
        /// The user name must be present and must match an email-address pattern; its label comes
        /// from a localization key.
        /// </summary>
        [LocalizedRequired]
        [LocalizedRegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Common.Login_Email_Address")]
        public string UserName { get; set; }

        [LocalizedRequired]
        [Localization("Common.Login_Password")]
        public string Password { get; set; }
    }
}
