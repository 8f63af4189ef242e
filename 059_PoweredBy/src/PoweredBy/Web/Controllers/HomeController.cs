/*
 * Serves the web shell: Index renders Index.html, and Error renders the view named by
 * CommonConstants.ErrorMessage.
 */
using PoweredBy.Web.Common;
using System.Web.Mvc;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class HomeController : Controller
    {
        // GET: Home
        public ActionResult Index()
        {
            return View("Index.html");
        }

        public ActionResult Error(object code)
        {
            // The code argument is not read; every error request shows the same view.
            return View(CommonConstants.ErrorMessage);
        }
    }
}
