/*
 * Describes one user by display name, login, initials, Guid, an integer Role and a project count,
 * with no checks on any of them.
 */
using System;
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class UserInfoModel
    {
        public UserInfoModel() { }
        public int ProjectCount { get; set; }
        public string UserName { get; set; }
        public Guid UserId { get; set; }
        public string Login { get; set; }
        public int Role { get; set; }
        public string Initials { get; set; }
    }
}
