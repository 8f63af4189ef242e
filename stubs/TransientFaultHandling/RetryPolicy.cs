// Stand-in for the Transient Fault Handling application block (Microsoft.Practices.*): retry
// policy, detection strategy and exponential back-off, with only what the callers use.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Practices.TransientFaultHandling
{
    /// <summary>Says whether to retry after a given number of failures, and how long to wait first.</summary>
    public abstract class RetryStrategy
    {
        /// <summary>When true the first retry runs at once, without waiting.</summary>
        public bool FastFirstRetry { get; set; } = true;

        public abstract bool ShouldRetry(int retryCount, Exception lastException, out TimeSpan delay);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    using Microsoft.Practices.TransientFaultHandling;

    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }

    /// <summary>
    /// Waits min + (2^retry - 1) * delta (with up to 20% jitter on the delta), at most max, for up
    /// to retryCount retries.
    /// </summary>
    public class ExponentialBackoff : RetryStrategy
    {
        private readonly int _retryCount;
        private readonly TimeSpan _minBackoff;
        private readonly TimeSpan _maxBackoff;
        private readonly TimeSpan _deltaBackoff;
        private readonly Random _random = new Random();

        public ExponentialBackoff(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff)
        {
            _retryCount = retryCount;
            _minBackoff = minBackoff;
            _maxBackoff = maxBackoff;
            _deltaBackoff = deltaBackoff;
        }

        public override bool ShouldRetry(int retryCount, Exception lastException, out TimeSpan delay)
        {
            delay = TimeSpan.Zero;
            if (retryCount >= _retryCount) return false;
            double jitter;
            lock (_random) jitter = 0.8 + _random.NextDouble() * 0.4;
            var increment = (Math.Pow(2, retryCount) - 1) * _deltaBackoff.TotalMilliseconds * jitter;
            delay = TimeSpan.FromMilliseconds(Math.Min(_minBackoff.TotalMilliseconds + increment, _maxBackoff.TotalMilliseconds));
            return true;
        }
    }

    public class RetryPolicy
    {
        public RetryPolicy(ITransientErrorDetectionStrategy errorDetectionStrategy, RetryStrategy retryStrategy)
        {
            ErrorDetectionStrategy = errorDetectionStrategy ?? throw new ArgumentNullException(nameof(errorDetectionStrategy));
            RetryStrategy = retryStrategy ?? throw new ArgumentNullException(nameof(retryStrategy));
        }

        public ITransientErrorDetectionStrategy ErrorDetectionStrategy { get; }
        public RetryStrategy RetryStrategy { get; }

        /// <summary>Raised before each retry with the retry number, the failure and the wait.</summary>
        public event EventHandler<RetryingEventArgs> Retrying;

        public Task ExecuteAsync(Func<Task> taskAction, CancellationToken cancellationToken = default(CancellationToken))
        {
            return ExecuteAsync(async () => { await taskAction().ConfigureAwait(false); return true; }, cancellationToken);
        }

        public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc, CancellationToken cancellationToken = default(CancellationToken))
        {
            for (var retry = 0; ; retry++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    return await taskFunc().ConfigureAwait(false);
                }
                catch (Exception ex) when (ErrorDetectionStrategy.IsTransient(ex) && RetryStrategy.ShouldRetry(retry, ex, out var delay))
                {
                    if (retry == 0 && RetryStrategy.FastFirstRetry) delay = TimeSpan.Zero;
                    Retrying?.Invoke(this, new RetryingEventArgs(retry + 1, delay, ex));
                    if (delay > TimeSpan.Zero) await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        public TResult ExecuteAction<TResult>(Func<TResult> func)
        {
            return ExecuteAsync(() => Task.FromResult(func())).GetAwaiter().GetResult();
        }
    }

    public class RetryingEventArgs : EventArgs
    {
        public RetryingEventArgs(int currentRetryCount, TimeSpan delay, Exception lastException)
        {
            CurrentRetryCount = currentRetryCount;
            Delay = delay;
            LastException = lastException;
        }

        public int CurrentRetryCount { get; }
        public TimeSpan Delay { get; }
        public Exception LastException { get; }
    }
}
