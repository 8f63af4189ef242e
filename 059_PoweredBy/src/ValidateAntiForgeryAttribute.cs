/*
 * For Web API actions called by forms-authenticated users, checks the anti-forgery token pair
 * unless the controller or action carries MarkerAttribute. The form token comes from a request
 * header and the cookie token from the cookie named by AntiForgeryConfig.CookieName.
 * AntiForgery.Validate compares the two, and on failure the filter sets a 401 response, which
 * short-circuits the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Web.Helpers;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

/// <summary>
/// Validates the anti-forgery token of requests made by forms-authenticated users
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
internal sealed class ValidateAntiForgeryAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        // Requests that are not forms-authenticated skip validation entirely.
        if (AuthenticationHelper.IsFormsAuthenticated() && !IsExempt(actionContext))
        {
            ValidateRequest(actionContext);
        }
    }

    private static void ValidateRequest(HttpActionContext actionContext)
    {
        HttpRequestHeaders headers = actionContext.Request.Headers;

        // A missing header leaves formToken null, and only the first value of a repeated header is
        // used.
        string formToken = null;
        IEnumerable<string> tokenValues;
        if (headers.TryGetValues(StringResolver.ResolveString(-755337351), out tokenValues))
        {
            formToken = tokenValues.FirstOrDefault();
        }

        CookieState cookie = headers.GetCookies()
            .Select(c => c[AntiForgeryConfig.CookieName])
            .FirstOrDefault();
        // A missing cookie leaves cookieToken null, and that null is passed on to Validate.
        string cookieToken = cookie != null ? cookie.Value : null;

        try
        {
            AntiForgery.Validate(cookieToken, formToken);
        }
        catch (System.Web.Mvc.HttpAntiForgeryException)
        {
            // Only anti-forgery failures become a 401 response; any other exception propagates.
            actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, StringResolver.ResolveString(-755365356));
        }
    }

    private bool IsExempt(HttpActionContext actionContext)
    {
        if (actionContext.ControllerContext != null && actionContext.ActionDescriptor != null)
        {
            // The controller's attribute is checked first, and the action method is inspected only
            // when the controller has none.
            var marker = actionContext.ControllerContext.Controller.GetType().GetCustomAttribute(typeof(MarkerAttribute)) as MarkerAttribute;
            if (marker == null)
            {
                marker = HttpActionContextExtensions.GetReflectedMethod(actionContext).GetCustomAttributes(typeof(MarkerAttribute)).FirstOrDefault() as MarkerAttribute;
            }

            return marker != null;
        }

        // Without a controller context or an action descriptor the request is not exempt and is
        // validated.
        return false;
    }
}
