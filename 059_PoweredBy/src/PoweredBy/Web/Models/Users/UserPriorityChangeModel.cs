/*
 * Request body pairing a user id with its new priority flag.
 */
namespace PoweredBy.Web.Models.Users
{
    public class UserPriorityChangeModel
    {
        public UserPriorityChangeModel()
        {
        }

        public int Id { get; set; }
        public bool IsPriority { get; set; }
    }
}
