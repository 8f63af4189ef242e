using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Body of UserProfileController.ChangePassword: the signed-in user's current password and the
    /// new one (both required, so a request without them fails model validation).
    /// </summary>
    public class ChangeUserPasswordModel
    {
        [Required]
        public string CurrentPassword { get; set; }

        [Required]
        public string NewPassword { get; set; }
    }
}
