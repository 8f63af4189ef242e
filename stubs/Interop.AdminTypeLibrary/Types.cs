// Stand-in for the GroupWise admin API (Interop.AdminTypeLibrary): the system, its domains, post
// offices, users, resources and distribution lists, read from this machine (see AdminStore.cs).
namespace Interop.AdminTypeLibrary
{
    public partial class System { }
    public partial class Users { }
    public partial class User { }
    public partial class User3 : User { }
    public partial class Resources { }
    public partial class Resource { }
    public partial class PostOffice { }
    public partial class Domain { }
    public partial class DistributionList { }
    public partial class DistributionLists { }
}
