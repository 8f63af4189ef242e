/*
 * Pairs a PageType with a flag saying whether it is viewed.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.Web.Models.Projects
{
    public class ViewedPage
    {
        public PageType PageType { get; set; }
        public bool IsViewed { get; set; }
    }
}
