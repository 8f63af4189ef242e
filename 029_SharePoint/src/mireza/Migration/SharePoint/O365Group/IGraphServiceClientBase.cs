/*
 * Settings shared by both Graph client interfaces: settable lists of status codes to retry or to
 * treat as safe, plus a token identifier.
 */
using System.Collections.Generic;
using System.Net;

namespace mireza.Migration.SharePoint.O365Group
{
    public interface IGraphServiceClientBase
    {
        List<HttpStatusCode> RetryStatusCodes { get; set; }

        List<HttpStatusCode> SafeStatusCodes { get; set; }

        string GetTokenIdentifier();
    }
}
