/*
 * Runs a service call on the thread pool, waits a bounded time for it, and turns every failure or
 * timeout into a ServiceCommunicationException. Consecutive timeouts are counted under a lock.
 * Once the count passes the limit, a cache flag is stored with an expiry, and while that flag is
 * present every public method throws at once without calling the service. A call that completes
 * removes the flag and resets the count, so only an unbroken run of timeouts trips it.
 */
using mireza.Common;
using NLog;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Common;
using System;
using System.Threading.Tasks;

namespace PoweredBy.Web.Utils
{
    public class ServiceCaller : IServiceCaller
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(ServiceCaller));
        /// <summary>
        /// Static, so every instance shares this lock, while the counter it guards is a
        /// per-instance field.
        /// </summary>
        private static readonly object Locker = new object();
        private readonly ICacheProvider _cacheProvider;
        private readonly ApplicationConfiguration _configuration;
        /// <summary>
        /// Timeouts since the last completed call; set back to zero on success and when the ignore
        /// flag is stored.
        /// </summary>
        private int _currentCountOfTimeoutCall;

        public ServiceCaller(ICacheProvider cacheProvider)
        {
            if (cacheProvider == null)
            {
                throw new ArgumentNullException(nameof(cacheProvider));
            }

            _cacheProvider = cacheProvider;
            _configuration = ApplicationConfiguration.GetConfiguration();
            _currentCountOfTimeoutCall = 0;
        }

        /// <summary>
        /// Waits for the given timeout, or ServiceTimeout when none is given, in milliseconds as
        /// Task.Wait takes them. A timed-out task is not cancelled and keeps running. If the action
        /// throws before the wait ends, Wait rethrows it as an AggregateException, which the catch
        /// logs, and the counter is left unchanged.
        /// </summary>
        public T SendMessage<T>(Func<T> action, int? timeout = default(int?), int? maxCountOfTimeoutCalls = default(int?))
        {
            CheckIfIgnored();
            var isSuccessful = false;
            var result = default(T);
            try
            {
                var task = Task.Run(action);
                task.Wait(timeout ?? _configuration.ServiceTimeout);
                CheckTimeout(action.Target, action.Method, maxCountOfTimeoutCalls, ref isSuccessful, ref result,
                    task);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // Reached on a timeout and on any exception, so callers only ever see
            // ServiceCommunicationException, and the original error appears only in the log.
            if (!isSuccessful)
            {
                throw new ServiceCommunicationException();
            }

            return result;
        }

        /// <summary>
        /// Same flow as SendMessage, with the timeout handling written inline. Task.Run unwraps the
        /// inner Task&lt;T&gt;, so the wait covers the asynchronous work, and the calling thread
        /// blocks until that work finishes or the wait ends.
        /// </summary>
        public T SendMessageAsync<T>(Func<Task<T>> action, int? timeout = default(int?), int? maxCountOfTimeoutCalls = default(int?))
        {
            CheckIfIgnored();
            bool isSuccessful = false;
            T result = default;
            try
            {
                var task = Task.Run(action);
                task.Wait(timeout ?? _configuration.ServiceTimeout);

                if (task.IsCompleted)
                {
                    result = task.Result;
                    _cacheProvider.Remove(CacheKeys.CACHE_IGNORE_SERVICETIMEOUT);
                    isSuccessful = true;
                    lock (Locker)
                    {
                        _currentCountOfTimeoutCall = 0;
                    }
                }
                else
                {
                    lock (Locker)
                    {
                        _currentCountOfTimeoutCall++;
                        Log.Info("There was some timeout exceed calls: {0}/{1}", _currentCountOfTimeoutCall, maxCountOfTimeoutCalls ?? _configuration.MaxCountOfTimeoutCalls);
                        // Strictly greater: with a limit of 3, the fourth consecutive timeout
                        // stores the flag and resets the count to zero.
                        if (_currentCountOfTimeoutCall > (maxCountOfTimeoutCalls ?? _configuration.MaxCountOfTimeoutCalls))
                        {
                            _currentCountOfTimeoutCall = 0;
                            Log.Error("Too many timeOut exceed calls on {0}.{1}, the service Call is ingored for {2} seconds", action.Target, action.Method, _configuration.IgnoreFailedServiceTimeout);
                            // The flag expires IgnoreFailedServiceTimeout milliseconds from now,
                            // and until then CheckIfIgnored rejects every call.
                            _cacheProvider.Add(CacheKeys.CACHE_IGNORE_SERVICETIMEOUT, true, DateTime.Now.AddMilliseconds(
                                        _configuration.IgnoreFailedServiceTimeout));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            if (!isSuccessful)
            {
                throw new ServiceCommunicationException();
            }

            return result;
        }

        /// <summary>
        /// Runs the action synchronously, with no timeout and no counting. Only the ignore flag is
        /// checked, and exceptions from the action reach the caller unchanged.
        /// </summary>
        public void SendCommand(Action action)
        {
            CheckIfIgnored();
            action.Invoke();
        }

        private void CheckIfIgnored()
        {
            // A missing entry has no value, so the call goes through; only a stored true blocks
            // it.
            var ignoreServiceTimeout = _cacheProvider.GetOrNull<bool>(CacheKeys.CACHE_IGNORE_SERVICETIMEOUT);

            if (ignoreServiceTimeout.HasValue && ignoreServiceTimeout.Value)
            {
                throw new ServiceCommunicationException();
            }
        }

        /// <summary>
        /// Shared tail of SendMessage. It reads the result of a completed task or records a
        /// timeout, and hands success and the result back through the ref parameters. target and
        /// run are used only in the log message.
        /// </summary>
        private void CheckTimeout<T>(object target, System.Reflection.MethodInfo run, int? maxCountOfTimeoutCalls, ref bool isSuccessful, ref T result,
            Task<T> task)
        {
            if (task.IsCompleted)
            {
                result = task.Result;
                _cacheProvider.Remove(CacheKeys.CACHE_IGNORE_SERVICETIMEOUT);
                isSuccessful = true;
                lock (Locker)
                {
                    _currentCountOfTimeoutCall = 0;
                }

            }
            else
            {
                lock (Locker)
                {
                    _currentCountOfTimeoutCall++;
                    Log.Info("There was some timeout exceed calls: {0}/{1}", _currentCountOfTimeoutCall, maxCountOfTimeoutCalls ?? _configuration.MaxCountOfTimeoutCalls);
                    if (_currentCountOfTimeoutCall > (maxCountOfTimeoutCalls ?? _configuration.MaxCountOfTimeoutCalls))
                    {
                        _currentCountOfTimeoutCall = 0;
                        Log.Error("Too many timeOut exceed calls on {0}.{1}, the service Call is ingored for {2} seconds", target, run,
                            _configuration.IgnoreFailedServiceTimeout);
                        _cacheProvider.Add(CacheKeys.CACHE_IGNORE_SERVICETIMEOUT, true, DateTime.Now.AddMilliseconds(
                            _configuration.IgnoreFailedServiceTimeout));
                    }
                }
            }
        }
    }
}
