/*
 * Extends the login model with an external login error message and Microsoft and Google enable
 * flags.
 */
namespace PoweredBy.Web.Models {
    public class ExtendedLoginModel : LoginModel {
        public string ExternalLoginErrorMessage { get; set; }

        public bool IsMicrosoftLoginEnabled { get; set; }

        public bool IsGoogleLoginEnabled { get; set; }
    }
}
