/// <summary>
/// What an AuthorizeActionAttribute checks on an action. ConfigurationId is first, so
/// default(AccessLevel) and the parameterless attribute both mean "role check only".
/// </summary>
public enum AccessLevel
{
    ConfigurationId = 0,
    None,
    Default,
    Anonymous,
    Authenticated,
    NotAudited,
    LocalOnly,
    Read,
    ReadOnly,
    Write,
    Edit,
    Standard,
    Elevated,
    EntireAccess,
    Admin,
    Helpdesk,
    User,
    UserCreate,
    UserManage,
    Customer,
    CustomerUser,
    Project,
    ProjectMember,
    ManageProjectSettings,
    Configuration,
    ConfigurationAccess,
    Statistics,
    ViewReports
}
