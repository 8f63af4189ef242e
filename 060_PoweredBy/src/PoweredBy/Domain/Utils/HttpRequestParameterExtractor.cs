/*
 * Finds a named request parameter by looking first at route values, then at the query string for
 * GET and DELETE, and otherwise at the JSON body. Each source gives null when the name is absent.
 * The body reader rewinds the stream, so later readers still see the whole body.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using mireza.Common;
using Microsoft.AspNetCore.Http;

namespace PoweredBy.Domain.Utils;

public static class HttpRequestParameterExtractor
{
    public static async Task<string> ExtractFromRequest( HttpContext httpContext, string parameterName )
    {
        ThrowIf.Argument.IsNull( httpContext, nameof( httpContext ));
        ThrowIf.Argument.IsEmpty( parameterName, nameof( parameterName ));

        var method = httpContext.Request.Method;

        var extractFromPathFirstAttempt = ExtractFromPath( httpContext, parameterName );
        if ( extractFromPathFirstAttempt != null )
            return extractFromPathFirstAttempt;

        // A route value wins even for POST. A GET without the query key returns null and never
        // reads the body.
        if ( method is "GET" or "DELETE" )
            return ExtractFromQuery( httpContext , parameterName );

        return await ExtractFromBody( httpContext, parameterName );
    }

    private static string ExtractFromQuery( HttpContext context, string parameterName )
    {
        return context.Request.Query[ parameterName ].FirstOrDefault();
    }

    private static async Task<string> ExtractFromBody( HttpContext context, string parameterName )
    {
        var request = context.Request;
        // Buffering makes the body readable again. The position is reset before reading, in case
        // something read it earlier, and again after, so the action still gets the whole body.
        request.EnableBuffering();
        request.Body.Position = 0;

        // The final true is leaveOpen, which keeps the request stream open after the reader is
        // disposed.
        using var reader = new StreamReader( request.Body, Encoding.UTF8, true, -1, true );
        var body = await reader.ReadToEndAsync();
        request.Body.Position = 0;

        try
        {
            // Only a top-level string property is returned. A numeric value, a non-object body, an
            // empty body or invalid JSON throws here and becomes null.
            return JsonNode.Parse( body )?[ parameterName ]?.GetValue<string>();
        }
        catch
        {
            return null;
        }
    }

    private static string ExtractFromPath( HttpContext context, string parameterName )
    {
        // The key match is ordinal and case-sensitive; a missing key yields a default pair with a
        // null value.
        // ASP.NET Core 2.x (net48) keeps the route values in the routing feature, not on the request.
        var routeValues = context.Features.Get<Microsoft.AspNetCore.Routing.IRoutingFeature>()?.RouteData?.Values;
        return routeValues?.FirstOrDefault( kv => kv.Key == parameterName ).Value?.ToString();
    }
}
