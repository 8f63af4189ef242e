/*
 * Adds a role name and a customer Guid to the base user model.
 */
using System;

namespace PoweredBy.Web.Models.Admin
{
    public class UserAdminModel : BaseUserAdminModel
    {
        public string Role { get; set; }

        public Guid CustomerId { get; set; }
    }
}
