/*
 * Returns the controller method behind a Web API action, unwrapping one decorator layer first, and
 * throws InvalidOperationException when no ReflectedHttpActionDescriptor is found.
 */
using System;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Services;

static class HttpActionContextExtensions {
    public static MethodInfo GetReflectedMethod(this HttpActionContext actionContext) {
        IDecorator<HttpActionDescriptor> decorator = actionContext.ActionDescriptor as IDecorator<HttpActionDescriptor>;

        // Only one layer is unwrapped, so a decorator whose Inner is another decorator yields null
        // and reaches the throw below.
        ReflectedHttpActionDescriptor reflectedActionDescriptor = (decorator != null) ? decorator.Inner as ReflectedHttpActionDescriptor :
            actionContext.ActionDescriptor as ReflectedHttpActionDescriptor;

        if (reflectedActionDescriptor == null) {
            throw new InvalidOperationException(string.Format("{0} isn't supported", actionContext.ActionDescriptor.GetType()));
        }

        return reflectedActionDescriptor.MethodInfo;
    }
}
