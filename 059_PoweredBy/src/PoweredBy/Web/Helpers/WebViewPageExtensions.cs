/*
 * Builds a typed HtmlHelper for any model type from a view page's own context.
 */
using System.Web.Mvc;

namespace PoweredBy.Web.Helpers
{
    public static class WebViewPageExtensions
    {
        public static HtmlHelper<TModel> GetHtmlHelper<TModel>(this WebViewPage page)
        {
            return new HtmlHelper<TModel>(page.ViewContext, page);
        }
    }
}
