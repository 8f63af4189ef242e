/*
 * Keeps one VolumeStateController per migration ID in a concurrent dictionary. A controller is
 * created and started, with 60000 as its last constructor argument, when watching begins. It is
 * disposed when watching stops or the validator is disposed. Status changes from every controller
 * are re-raised through OnStatusChanged with this validator as sender. GetVolumeCap reads cap data
 * directly through the requester, optionally wrapped in retries, and GetState returns a watched
 * migration's current state. Starting, stopping, disposing and state lookups log failures instead
 * of throwing.
 */
using System.Collections.Concurrent;
using NLog;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Extensions;
using PoweredBy.Common.Models.VolumeCap;
using mireza.Common;

namespace PoweredBy.Domain.VolumeSizeValidator;

public class VolumeSizeValidator : IVolumeSizeValidator, IDisposable
{
    private readonly ConcurrentDictionary<string, VolumeStateController> _migrations = new();
    private static readonly Logger _logger = LogManager.GetLogger(nameof(VolumeSizeValidator));
    private readonly IVolumeCapRequester _volumeCapRequester;
    private readonly RetryExecuterBase _retryExecuter;
    private event EventHandler<VolumeStatusChangedEventArgs>? _statusChanged;
    /// <summary>
    /// Subscribers are stored in _statusChanged, which is passed by ref to Raise so forwarded
    /// events reach the current subscriber list.
    /// </summary>
    public event EventHandler<VolumeStatusChangedEventArgs> OnStatusChanged { add => _statusChanged += value; remove => _statusChanged -= value; }

    public VolumeSizeValidator(IVolumeCapRequester volumeCapRequester, IRetryExecuter retryExecuter)
    {
        _volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
        _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(3, 300, 10000));
    }

    /// <summary>
    /// With useRetry the requester call runs through the retry executer under the name
    /// GetVolumeCap. Without it, exceptions from GetVolumeCapData reach the caller directly.
    /// </summary>
    public VolumeCapResponse GetVolumeCap(VolumeCapRequestParameters parameters, bool useRetry = true, bool useCache = true)
    {
        return useRetry
            ? _retryExecuter.Execute(() => _volumeCapRequester.GetVolumeCapData(parameters, useCache), nameof(GetVolumeCap))
            : _volumeCapRequester.GetVolumeCapData(parameters, useCache);
    }

    public async Task StartWatch(string migrationId, VolumeCapRequestParameters parameters)
    {
        try
        {
            _logger.Trace($"<{migrationId}> Starting volume size validator for domain '{parameters.Domain}'...");
            // The check is followed by TryAdd. If two calls race on the same ID, only the one
            // whose TryAdd succeeds subscribes and starts its controller; the other controller is
            // dropped unstarted.
            if (!_migrations.ContainsKey(migrationId))
            {
                VolumeStateController volumeHandler = new(_volumeCapRequester, parameters, migrationId, 60000);
                if (_migrations.TryAdd(migrationId, volumeHandler))
                {
                    // Subscribing before Start means status changes raised while starting are
                    // already forwarded.
                    volumeHandler.OnStatusChanged += OnProggressChanged;
                    await volumeHandler.Start().ConfigureAwait(false);
                    _logger.Trace($"<{migrationId}> Started volume size validator for domain '{parameters.Domain}'.");
                }
            }
            else
            {
                _logger.Trace($"<{migrationId}> Volume size validator for domain '{parameters.Domain}' is already started.");
            }
        }
        catch (Exception ex)
        {
            // Failures are swallowed. If Start throws, the controller stays in the dictionary, so
            // a later StartWatch for that ID logs it as already started.
            _logger.Error(ex, $"Failed to start volume size validator, exiting...");
        }
    }

    public void StopWatch(string migrationId)
    {
        try
        {
            _logger.Trace($"<Dotted> Stopping volume size validator for migration ID '{migrationId}'...");
            // The entry is removed before disposal, so a later StartWatch with the same ID creates
            // a fresh controller. An unknown ID does nothing.
            if (_migrations.TryRemove(migrationId, out VolumeStateController? volumeHandler))
            {
                _logger.Trace($"<Dotted> Stopped volume size validator for migration ID '{migrationId}'.");
                volumeHandler.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to stop volume size validator.");
        }
    }

    public void Dispose()
    {
        try
        {
            _logger.Trace($"Disposing VolumeSizeValidator...");
            // Disposes each controller over a snapshot but leaves the entries in the dictionary.
            // An exception from one controller stops disposal of the rest.
            _migrations.Values.ToList().ForEach(migration => migration.Dispose());
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to dispose VolumeSizeValidator.");
        }
    }

    public VolumeCapState GetState(string migrationId)
    {
        // An unknown migration ID yields a new default VolumeCapState rather than null.
        VolumeCapState state = new VolumeCapState();
        try
        {
            if (_migrations.TryGetValue(migrationId, out VolumeStateController? migrationVolume))
            {
                state = migrationVolume.State;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error occured trying to get validator state for migration <{migrationId}>, exiting...");
        }
        return state;
    }

    /// <summary>
    /// Re-raises a controller's event to this validator's subscribers, replacing the sender with
    /// this instance.
    /// </summary>
    private void OnProggressChanged(object? sender, VolumeStatusChangedEventArgs args) => args.Raise(this, ref _statusChanged);
}
