/*
 * Registers the application-wide filters: MVC error handling and HTTPS enforcement, plus a Web API
 * ConfigurationContextFilter built from the Autofac application container.
 */
using System.Web.Http.Filters;
using System.Web.Mvc;
using Autofac.Integration.Mvc;

internal sealed class FilterConfig
{
    public static void RegisterGlobalFilters(GlobalFilterCollection filters)
    {
        filters.Add(new HandleErrorAttribute());
        filters.Add(new RequireHttpsAttribute());
    }

    public static void RegisterHttpFilters(HttpFilterCollection filters)
    {
        filters.Add(new ConfigurationContextFilter(AutofacDependencyResolver.Current.ApplicationContainer));
    }
}
