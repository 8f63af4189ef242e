/*
 * Lets one machine claim the primary role through a single shared registry entry and keep that
 * claim alive with a timestamp heartbeat, while other instances ask whether a live primary exists.
 * RegisterPrimaryService writes an entry naming this machine and, by default, starts a background
 * loop that refreshes the entry's timestamp every heartbeat interval. Dispose cancels that loop
 * and writes DateTime.MinValue, so the entry reads as dead at once. The heartbeat loop and Dispose
 * share the entry object in mMasterRegistryEntry, so RegisterPrimaryService must run before either
 * of them touches it.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using NLog;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Flamingo;
using PoweredBy.MigrationInterface.Grpc;
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace PoweredBy.Domain.PrimaryServiceRegistry;

public sealed class PrimaryServiceGuard : IPrimaryServiceGuard
{
  private static readonly Logger Logger = LogManager.GetLogger(nameof(PrimaryServiceGuard));

  private readonly int mHeartbeatIntervalMilliseconds;
  private readonly int mPrimaryDeadTimeoutMilliseconds;
  private readonly IMasterRegistryRepository mMasterRegistryRepository;
  private readonly IOptions<ServiceConfig> mServiceConfigOptions;
  private CancellationTokenSource? mCancellationToken;
  private MasterRegistryEntry mMasterRegistryEntry;
  private readonly string mEndpointName;
  private readonly string mHostName;

  public PrimaryServiceGuard(IMasterRegistryRepository masterRegistryRepository, ICloudHostNameResolver cloudHostNameResolver, IOptions<ServiceConfig> serviceConfig)
  {
    mMasterRegistryRepository = masterRegistryRepository ?? throw new ArgumentNullException(nameof(masterRegistryRepository));
    ThrowIf.Argument.IsNull(cloudHostNameResolver);
    mServiceConfigOptions = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
    // When the options value is null, the interval falls back to 30 000 ms and the dead timeout to
    // 180 000 ms, so a primary still counts as alive for up to six heartbeat intervals after its
    // last beat.
    mHeartbeatIntervalMilliseconds = mServiceConfigOptions?.Value?.PrimaryHeartbeatIntervalMilliseconds ?? 30 * 1000;
    mPrimaryDeadTimeoutMilliseconds = mServiceConfigOptions?.Value?.PrimaryDeadTimeoutMilliseconds ?? 3 * 60 * 1000;
    mEndpointName = Environment.MachineName;

    try
    {
      // A failing resolver is logged and not rethrown. mHostName is then left null, and the
      // service still registers, with no host name.
      mHostName = cloudHostNameResolver.GetHostNameFromMetadata();
    }
    catch (Exception e1)
    {
      Logger.Error(e1, "Incapable to fetch the host name during PrimaryServiceGuard construction.");
    }

  }

  public bool IsThereRunningPrimaryService()
  {
    bool isThere = false;
    MasterRegistryEntry masterRegistryEntry = mMasterRegistryRepository.Get();

    // An entry naming this machine is never reported as another running primary. With the default
    // 180 000 ms timeout, an entry stamped two minutes ago gives 120 000 < 180 000 and counts as
    // running, while one stamped four minutes ago, or set to DateTime.MinValue by Dispose, gives
    // false.
    if (masterRegistryEntry != null && masterRegistryEntry.MasterEndpoint != mEndpointName)
    {
      isThere = (DateTime.UtcNow - masterRegistryEntry.Timestamp).TotalMilliseconds < mPrimaryDeadTimeoutMilliseconds;
    }
    return isThere;
  }

  /// <summary>
  /// Disposes the instance and stops updating the timestamp. Killing the heartbeat loop and setting
  /// the registry entry to DateTime.MinValue.
  /// </summary>
  public void Dispose()
  {
    // Only an instance that started the heartbeat has a token source. If it registered with
    // updateAliveStatus false, or never registered, the registry is left untouched here.
    if (mCancellationToken != null)
    {
      mCancellationToken.Cancel();
      mMasterRegistryEntry.Timestamp = DateTime.MinValue;
      mMasterRegistryRepository.Update(mMasterRegistryEntry);
    }
  }

  /// <summary>Gets the address to the Primary grpc service.</summary>
  public string GetPrimaryServiceHost()
  {
    return mMasterRegistryRepository.Get()?.MasterEndpoint;
  }

  /// <summary> Gets the url to the web portal of the currently running primary service instance.</summary>
  public string GetPrimaryServiceUrl()
  {
    return mMasterRegistryRepository.Get()?.PrimaryServiceUrl;
  }

  /// <summary>Checks if there is any registered primary service and registers itself if there isn't.</summary>
  public void RegisterPrimaryService(bool updateAliveStatus = true)
  {
    // The entry is written without checking for an existing one, replacing whichever machine held
    // it, so a caller that must not take over from a live primary has to check
    // IsThereRunningPrimaryService first.
    mMasterRegistryEntry = new MasterRegistryEntry
    {
      MasterEndpoint = mEndpointName,
      Timestamp = DateTime.UtcNow,
      HostName = mHostName
    };
    mMasterRegistryRepository.InsertOrUpdate(mMasterRegistryEntry);
    Logger.Trace("This service have become the primary service in the domain, {EndPoint}", mEndpointName);

    if (updateAliveStatus)
    {
      BeginUpdatingAliveStatus();
    }
  }

  /// <summary>
  /// Any exception is logged and swallowed, so a failed update skips a single beat and the
  /// heartbeat task keeps running.
  /// </summary>
  private void UpdateAliveStatus()
  {
    // The timestamp is set on the shared entry before the write, so after a failed update the
    // in-memory entry is ahead of the stored one until a later beat succeeds.
    mMasterRegistryEntry.Timestamp = DateTime.UtcNow;
    try
    {
      mMasterRegistryRepository.Update(mMasterRegistryEntry);
    }
    catch (Exception e)
    {
      Logger.Error(e, "Error while updating PrimaryServiceGuard.");
    }
  }

  private void BeginUpdatingAliveStatus()
  {
    mCancellationToken = new CancellationTokenSource(); //add no timeout
    Task.Factory.StartNew(SendHeartbeats, mCancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
  }

  private async Task SendHeartbeats()
  {
    // A cancel during the delay makes Task.Delay throw an OperationCanceledException, which ends
    // the loop without another update. The loop condition covers a cancel that arrives while an
    // update is running.
    while (!mCancellationToken.IsCancellationRequested)
    {
      UpdateAliveStatus();
      await Task.Delay(mHeartbeatIntervalMilliseconds, mCancellationToken.Token);
    }
  }
}
