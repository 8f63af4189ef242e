/*
 * Polls an IVolumeCapRequester for one migration's volume cap state on a background loop, keeps
 * the latest result in State and raises OnStatusChanged when the status differs from the previous
 * poll. Start runs StartPoolingVolumeState through Task.Run with the controller's one token.
 * Polling ends when a result is not capped or has status Capped, both of which cancel that token,
 * or when Dispose cancels it. The cancellation then surfaces in Start as TaskCanceledException and
 * is logged at Info.
 */
using System.Reflection;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using PoweredBy.Common.Extensions;

namespace PoweredBy.Domain.VolumeSizeValidator
{
    internal class VolumeStateController : IDisposable
    {
        private readonly IVolumeCapRequester _volumeCapRequester;
        private readonly VolumeCapRequestParameters _parameters;
        private readonly string _migrationId;
        private readonly int _pollingInterval;
        /// <summary>
        /// Not readonly because the add and remove accessors swap it atomically and it is passed by
        /// ref when raising.
        /// </summary>
        private EventHandler<VolumeStatusChangedEventArgs> _statusChanged;
        private readonly CancellationTokenSource _tokenSource;
        private VolumeCapState _boundState;
        private static readonly Logger _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

        public event EventHandler<VolumeStatusChangedEventArgs> OnStatusChanged
        {
            // Lock-free subscribe: the combined delegate is stored only if the field still holds
            // the one just read. If another thread changed it, CompareExchange returns the newer
            // value and the loop retries, so concurrent subscriptions are not lost.
            add
            {
                EventHandler<VolumeStatusChangedEventArgs> prevEvt;
                EventHandler<VolumeStatusChangedEventArgs> evt = _statusChanged;

                do
                {
                    prevEvt = evt;
                    EventHandler<VolumeStatusChangedEventArgs> newEvt = (EventHandler<VolumeStatusChangedEventArgs>)Delegate.Combine(prevEvt, value);
                    evt = Interlocked.CompareExchange(ref _statusChanged, newEvt, prevEvt);
                }

                while (evt != prevEvt);
            }
            // Removing a handler that is not subscribed makes Delegate.Remove return the same
            // delegate, so the loop ends after one pass with nothing changed.
            remove
            {
                EventHandler<VolumeStatusChangedEventArgs> prevEvt;
                EventHandler<VolumeStatusChangedEventArgs> evt = _statusChanged;

                do
                {
                    prevEvt = evt;
                    EventHandler<VolumeStatusChangedEventArgs> newEvt = (EventHandler<VolumeStatusChangedEventArgs>)Delegate.Remove(prevEvt, value);
                    evt = Interlocked.CompareExchange(ref _statusChanged, newEvt, prevEvt);
                }

                while (evt != prevEvt);
            }
        }

        /// <summary>
        /// Shared by the loop, Task.Run and Dispose and never reset, so a controller cannot poll
        /// again once cancelled.
        /// </summary>
        public CancellationTokenSource TokenSource
            => _tokenSource;

        /// <summary>
        /// Replaced, not mutated, on each usable poll; the setter is public, so callers can
        /// overwrite it too.
        /// </summary>
        public VolumeCapState State
        {
            get => _boundState;
            set => _boundState = value;
        }

        /// <summary>
        /// pollingInterval is in milliseconds as Task.Delay takes it; the default 60 * 1000 means
        /// one poll every 60 seconds. A null requester, parameters or migration id throws
        /// ArgumentNullException.
        /// </summary>
        public VolumeStateController(IVolumeCapRequester volumeCapRequester, VolumeCapRequestParameters parameters, string migrationId, int pollingInterval = 60 * 1000)
        {
            _volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            _migrationId = migrationId ?? throw new ArgumentNullException(nameof(migrationId));
            _pollingInterval = pollingInterval;
            _tokenSource = new CancellationTokenSource();

            State = new VolumeCapState();
        }

        /// <summary>
        /// Only cancels the token; a running loop ends at its current or next delay, and a later
        /// Start ends at once with a logged cancellation.
        /// </summary>
        public void Dispose()
        {
            TokenSource.Cancel();
        }

        public async Task Start()
        {
            try
            {
                // An already cancelled token cancels the run before the loop starts; a cancelled
                // Task.Delay inside the loop also ends here as TaskCanceledException.
                await Task.Run(StartPoolingVolumeState, TokenSource.Token);
            }
            catch (TaskCanceledException)
            {
                _logger.Info($"Operation getting volume state was canceled");
            }
            catch (Exception e)
            {
                // Other failures are logged and swallowed, so the task from Start still completes
                // normally.
                _logger.Error(e, $"Error while monitoring volume state");
            }
        }

        /// <summary>
        /// One poll; any exception is logged and swallowed, so the loop tries again after the
        /// interval.
        /// </summary>
        private void UpdateVolumeCapRequestStatus()
        {
            try
            {
                _logger.Debug($"Getting volume cap of {GetDomain()} with migration id {_migrationId}");

                var state = _volumeCapRequester.GetVolumeState(_parameters, true);

                // Returns before State changes or the token is cancelled, so polling continues and
                // no event fires.
                if (state.Status == VolumeCapStatus.NotSupportedVolumeCheck)
                {
                    _logger.Warn($"Volume check is not supported");
                    return;
                }

                // Checked before State is replaced, so it compares against the previous poll; on
                // the first poll that is the freshly constructed VolumeCapState.
                bool bindingChanged = State.Status != state.Status;
                if (bindingChanged)
                    _logger.Debug($"Status changed from {State.Status} to {state.Status} of {GetDomain()}");

                State = state;

                // A result that is capped with any status other than Capped leaves the token alone
                // and polls again after the interval.
                if (!State.Capped)
                {
                    _logger.Debug($"Migration was not capped");
                    TokenSource.Cancel();
                }
                else if (State.Status == VolumeCapStatus.Capped)
                {
                    _logger.Debug($"Migration was capped");
                    TokenSource.Cancel();
                }

                // Raised after State is assigned and after any cancellation, so handlers see the
                // new state even on the final poll.
                if (bindingChanged)
                    new VolumeStatusChangedEventArgs(State, _migrationId).Raise(this, ref _statusChanged);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error while getting volumes cap status of {GetDomain()} with migration id {_migrationId}");
            }
        }

        private string GetDomain()
            => _parameters.Domain;

        /// <summary>
        /// A cancellation made during UpdateVolumeCapRequestStatus is seen by Task.Delay, which
        /// throws instead of waiting, rather than by the while test.
        /// </summary>
        private async Task StartPoolingVolumeState()
        {
            while (!TokenSource.IsCancellationRequested)
            {
                UpdateVolumeCapRequestStatus();

                await Task.Delay(_pollingInterval, TokenSource.Token);
            }
        }
    }
}
