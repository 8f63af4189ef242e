using PoweredBy.Common.Models;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A page of the web app (for example an introduction page) that a user has already seen.
/// </summary>
public class UserViewedPageEntry
{
    public Guid UserId { get; set; }
    public PageType PageType { get; set; }
    public bool Viewed { get; set; }
}
