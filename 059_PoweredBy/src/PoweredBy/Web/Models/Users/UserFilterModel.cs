/*
 * User-list filter: export and import user types to match, plus optional migrate and priority
 * flags. Both lists start empty rather than null.
 */
namespace PoweredBy.Web.Models.Users
{
    using System.Collections.Generic;

    using PoweredBy.Web.Models;

    using mireza.Migration.Core;

    public class UserFilterModel : IUserTypeSettings
    {
        public UserFilterModel()
        {
        }

        public List<UserType> ExportUserTypes { get; set; } = new List<UserType>();

        public List<UserType> ImportUserTypes { get; set; } = new List<UserType>();

        public bool? Migrate { get; set; }

        public bool? Priority { get; set; }
    }
}
