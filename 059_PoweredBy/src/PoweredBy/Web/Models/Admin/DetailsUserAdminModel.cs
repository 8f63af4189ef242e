/*
 * Extends the base user admin model with role choices, the selected role, and a password with its
 * confirmation.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Admin
{
    public class DetailsUserAdminModel : BaseUserAdminModel
    {
        public SelectListItem SelectedRole { get; set; }

        [Localization("Common.User_UserRole")]
        public List<SelectListItem> Roles { get; set; }

        /// <summary>
        /// Requires at least 12 characters with a digit, a lowercase letter, an uppercase letter
        /// and a symbol, so Abcdefghij1! passes.
        /// </summary>
        [Localization("Common.User_Password")]
        [LocalizedRegularExpressionAttribute(@"((?=.*\d)(?=.*[a-z])(?=.*[A-Z])(?=.*[^a-zA-Z0-9]).{12,})", "InvalidPassword")]
        public string Password { get; set; }

        [Localization("Common.User_ConfirmPassword")]
        public string ConfirmPassword { get; set; }
    }
}
