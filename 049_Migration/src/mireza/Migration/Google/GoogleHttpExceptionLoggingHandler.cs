/*
 * Request-level exception handler for the Google client library that only logs: at trace level it
 * writes the failing request's URL and body.
 */
using System;
using System.Threading.Tasks;
using Google.Apis.Http;
using NLog;

namespace mireza.Migration.Google
{
  public class GoogleHttpExceptionLoggingHandler : IHttpExceptionHandler
  {
    private readonly ILogger _logger;

    public GoogleHttpExceptionLoggingHandler(ILogger logger)
    {
      _logger = logger;
    }

    public async Task<bool> HandleExceptionAsync(HandleExceptionArgs args)
    {
      try
      {
        // Reading the body may itself throw. Any error in logging is caught and traced so it never
        // replaces the original HTTP exception.
        if (_logger.IsTraceEnabled && args?.Request != null)
        {
          var requestBody = args.Request.Content == null ? null : await args.Request.Content.ReadAsStringAsync();

          _logger.Trace("Request {Url} HttpExecExceptionHandler - RequestBody:{RequestBody}", args.Request.RequestUri, requestBody ?? "none");
        }
      }
      catch (Exception ex)
      {
        _logger.Trace(ex, "Failure logging GoogleHttpExceptionLoggingHandler");
      }

      // Returning false tells the Google client that the exception was not handled, so this
      // handler never causes a retry of its own.
      return false;
    }
  }
}
