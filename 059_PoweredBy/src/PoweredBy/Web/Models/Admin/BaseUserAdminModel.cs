namespace PoweredBy.Web.Models.Admin
{
    /// <summary>
    /// The user fields the admin grid and the user dialog share; Id is the user's Guid as text
    /// (empty for a new user); VATNumber is not stored for a user, so it is shown empty.
    /// </summary>
    public class BaseUserAdminModel
    {
        public string Id { get; set; }
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string VATNumber { get; set; }
        public bool IsActive { get; set; }
    }
}
