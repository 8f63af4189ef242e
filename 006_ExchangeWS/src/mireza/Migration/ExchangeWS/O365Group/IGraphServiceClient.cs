/*
 * Wraps a Graph request as a task held in Execute, with untyped and typed variants, plus lists of
 * HTTP status codes to retry or treat as safe, and a token identifier getter.
 */
using System.Collections.Generic;
using Microsoft.Graph;
using System.Net;


namespace mireza.Migration.ExchangeWS.O365Group
{
    public interface IGraphServiceClientBase
    {
        List<HttpStatusCode> RetryStatusCodes { get; set; }
        List<HttpStatusCode> SafeStatusCodes { get; set; }
        string GetTokenIdentifier();
    }

    public interface IGraphServiceClient : IGraphServiceClientBase
    {
        System.Threading.Tasks.Task Execute { get; set; }
    }

    public interface IGraphServiceClient<T> : IGraphServiceClientBase
    {
        System.Threading.Tasks.Task<T> Execute { get; set; }
    }
}
