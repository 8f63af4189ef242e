/*
 * Extension methods on ApiController that wrap an outcome in an ActionResult envelope, so every
 * action returns the same shape: a Status with a success flag and a message. Only the generic
 * Success overload fills Value; the failure overloads leave it at its default.
 * FailureFromModelState builds its message from the controller's ModelState rather than taking one
 * from the caller.
 */
using System.Linq;
using System.Net.Http;
using MelveVia.Grpc.Common.Models;
using Newtonsoft.Json;
using System.Web.Http;

internal static class ApiResultExtensions
{
    /// <summary>
    /// Value is not set, so callers get default(TResult) alongside the failure status.
    /// </summary>
    public static ActionResult<TResult> Failure<TResult>(this ApiController resource, string message)
    {
        return new ActionResult<TResult>
        {
            Status = new Status()
            {
                Success = false,
                Message = message
            }
        };
    }

    public static ActionResult<TResult> Success<TResult>(this ApiController resource, TResult result, string message)
    {
        return new ActionResult<TResult>
        {
            Status = new Status()
            {
                Success = true,
                Message = message
            },
            Value = result
        };
    }

    public static ActionResult Success(this ApiController resource, string message)
    {
        return new ActionResult()
        {
            Status = new Status()
            {
                Success = true,
                Message = message
            }
        };
    }

    public static ActionResult Failure(this ApiController resource, string message)
    {
        return new ActionResult()
        {
            Status = new Status()
            {
                Success = false,
                Message = message
            }
        };
    }

    public static ActionResult<TResult> FailureFromModelState<TResult>(this ApiController resource)
    {
        return new ActionResult<TResult>
        {
            Status = new Status()
            {
                Success = false,
                Message = GetModelStateValidationErrors(resource)
            }
        };
    }

    private static string GetModelStateValidationErrors(ApiController controller)
    {
        // Only entries that have errors are kept, and keys are dropped. For example, errors "a"
        // and "b" on one key and "c" on another give "[a,b]; [c]". A valid ModelState gives an
        // empty string.
        var errors = controller.ModelState
            .Where(q => q.Value.Errors.Count > 0)
            .Select(q => $"[{string.Join(",", q.Value.Errors.Select(kv => kv.ErrorMessage).ToArray())}]")
            .ToArray();
        return string.Join("; ", errors);
    }
}
