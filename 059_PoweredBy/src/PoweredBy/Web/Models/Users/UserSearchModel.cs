/*
 * Search request for the user list. It carries an echo counter, page start and length, free text,
 * the sort column and direction, and user-type filters. Nullable flags let each criterion be left
 * out.
 */
namespace PoweredBy.Web.Models.Users
{
    using mireza.Migration.Core;

    using System.Collections.Generic;

    public class UserSearchModel : IUserTypeSettings
    {
        public UserSearchModel()
        {
            // Both lists start empty so filters can be applied without null checks.
            ExportUserTypes = new List<UserType>();
            ImportUserTypes = new List<UserType>();
        }

        public int Echo { get; set; }

        public int PageStart { get; set; }

        public int PageLength { get; set; }

        public string SearchText { get; set; }

        public string SortingColumn { get; set; }

        public string SortingDirection { get; set; }

        public List<UserType> ExportUserTypes { get; set; }
        public List<UserType> ImportUserTypes { get; set; }
        /// <summary>
        /// Each nullable flag separates "not given" (null) from an explicit true or false.
        /// </summary>
        public bool? Migrate { get; set; }
        public bool? Priority { get; set; }
        public bool? Mail { get; set; }
        public bool? Contacts { get; set; }
        public bool? Tasks { get; set; }
        public bool? Drive { get; set; }
        public bool? Sites { get; set; }
        public bool? Calendar { get; set; }
        public bool? Notes { get; set; }
        public bool? Channels { get; set; }
        public bool? SendEmailOnComplete { get; set; }
    }
}
