using MelveVia.Grpc.Common.Models;
using NLog;

namespace PoweredBy.Common.Utils
{
    /// <summary>
    /// Runs a step that must not break its caller: an exception is logged and reported in the
    /// returned result (Status.Success false, Status.Message the exception message) instead of
    /// being thrown.
    /// </summary>
    public static class SafeActionUtil
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(SafeActionUtil));

        public static ActionResult Execute(Action action)
        {
            try
            {
                action();
                return new ActionResult { Status = new Status(true) };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Safe action failed: {0}", ex.Message);
                return new ActionResult { Status = new Status(false, ex.Message) };
            }
        }

        public static ActionResult<T> Execute<T>(Func<T> function)
        {
            try
            {
                return new ActionResult<T> { Status = new Status(true), Value = function() };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Safe action failed: {0}", ex.Message);
                return new ActionResult<T> { Status = new Status(false, ex.Message) };
            }
        }
    }
}
