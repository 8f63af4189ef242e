using System;
using mireza.Common;
using Medallion.Threading;
using NLog;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Timer used for holding semaphore locks.
    /// </summary>
    public class VaultSemaphoreTimer : System.Timers.Timer
    {
        private readonly Action _runOnTimerStart;
        private readonly IDistributedSynchronizationHandle _semaphoreLockHandle;
        private readonly VaultRequestType _requestType;
        private string _timerId;

        /// <summary>
        /// Creates a VaultSemaphoreTimer for given timespan.
        /// </summary>
        /// <param name="interval">Interval for the timer in milliseconds.</param>
        /// <param name="semaphoreLockHandle">Handle for the semaphore lock that should be released after timer elapses.</param>
        /// <param name="requestType">Finite request type constants to indicate processing stage.</param>
        /// <param name="runOnTimerElapsed">Action which should be executed when Timer elapses.</param>
        /// <param name="runOnTimerStart">Action which should be executed when Timer starts.</param>
        public VaultSemaphoreTimer(double interval, IDistributedSynchronizationHandle semaphoreLockHandle
            , VaultRequestType requestType, Action<object, System.Timers.ElapsedEventArgs> runOnTimerElapsed, Action runOnTimerStart)
            : base(interval)
        {
            ThrowIf.Argument.IsNull(interval, nameof(interval));
            ThrowIf.Argument.IsNull(semaphoreLockHandle, nameof(semaphoreLockHandle));
            ThrowIf.Argument.IsNull(requestType, nameof(requestType));
            ThrowIf.Argument.IsNull(runOnTimerElapsed, nameof(runOnTimerElapsed));
            ThrowIf.Argument.IsNull(runOnTimerStart, nameof(runOnTimerStart));

            _semaphoreLockHandle = semaphoreLockHandle;
            _requestType = requestType;
            _runOnTimerStart = runOnTimerStart;
            // Fires once only; the elapsed handler disposes the timer, so it cannot be restarted.
            AutoReset = false;
            // Stays idle until Start is called, so the lock is held without a countdown until
            // then.
            Enabled = false;
            // The handler receives this timer as sender, which the manager relies on to find and
            // release it.
            Elapsed += runOnTimerElapsed.Invoke;

            // A new GUID per timer keeps ids unique across the manager's list.
            TimerId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Finite request type constants to indicate processing stage.
        /// </summary>
        public VaultRequestType RequestType { get => _requestType; }
        /// <summary>
        /// Unique identifier for the Timer.
        /// </summary>
        public string TimerId { get => _timerId; set => _timerId = value; }

        /// <summary>
        /// Indicates if current timer is active or not.
        /// </summary>
        public bool HasTimer { get => Enabled; }

        /// <summary>
        /// Releases related semaphore lock that current timer is holding.
        /// </summary>
        public void ReleaseLock()
        {
            // Disposing the handle returns the slot to the shared semaphore.
            _semaphoreLockHandle.Dispose();
        }

        /// <inheritdoc/>
        public new void Start()
        {
            // The start action runs before the countdown begins, so the wait event is cleared
            // before the timer can elapse and set it again.
            _runOnTimerStart.Invoke();
            base.Start();
        }
    }
}
