/*
 * Declares an MVC controller with no actions, limited by Authorize to authenticated users.
 */
using System.Web.Mvc;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class DeveloperHelperController : Controller
    {
    }
}
