/*
 * Records, for one login, whether the page of a given PageType has been viewed.
 */
using PoweredBy.Common.Models;
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class ViewedPageModel
    {
        public ViewedPageModel() { }
        public PageType PageType { get; set; }
        public bool IsViewed { get; set; }
        public string Login { get; set; }
    }
}
