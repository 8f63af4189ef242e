/*
 * Captures the client address and user agent of an incoming request for auditing and exposes them
 * read-only through IAuditRequestContext. Both constructors fill the values through ReadRequest,
 * and nothing changes them afterwards.
 */
using System.Net.Http;
using System.Web;

internal sealed class AuditRequestContext : MelveVia.Grpc.Common.Interfaces.IAuditRequestContext
{
    private string ipAddress;
    private string userAgent;

    public AuditRequestContext(System.Net.Http.HttpRequestMessage request)
    {
        // The HttpContextWrapper is looked up in the message properties under a resolved key. When
        // that key is absent or holds another type, IpAddress and UserAgent stay null.
        if (request.Properties.ContainsKey(StringResolver.ResolveString(-755330648)))
        {
            System.Web.HttpContextWrapper httpContext = request.Properties[StringResolver.ResolveString(-755330648)] as System.Web.HttpContextWrapper;
            if (httpContext != null)
            {
                ReadRequest(httpContext.Request);
            }
        }
    }

    public AuditRequestContext(System.Web.HttpRequestBase request)
    {
        ReadRequest(request);
    }

    private void ReadRequest(System.Web.HttpRequestBase request)
    {
        SetIpAddress(request.UserHostAddress);
        SetUserAgent(request.UserAgent);
    }

    public string IpAddress
    {
        get
        {
            return ipAddress;
        }
    }

    private void SetIpAddress(string value)
    {
        ipAddress = value;
    }

    public string UserAgent
    {
        get
        {
            return userAgent;
        }
    }

    private void SetUserAgent(string value)
    {
        userAgent = value;
    }
}
