/*
 * Records user login and logoff events by forwarding them to a callback manager. Each public
 * method checks its user context, calls the version check, then hands off to a shared private
 * helper. The helper looks up the customer's first configuration, builds an activity item carrying
 * the configuration's platform and a completion message, and sends it to the configuration's
 * import domain. Errors inside the helper are logged and not rethrown.
 */
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace PoweredBy.Domain.Flamingo;

public class FlamingoAPIActivityTracker : IFlamingoAPIActivityTracker
{
    private readonly IFlamingoCallbackManager _flamingoCallbackManager;
    private static readonly Logger Logger = LogManager.GetLogger(nameof(FlamingoAPIActivityTracker));

    public FlamingoAPIActivityTracker(IFlamingoCallbackManager flamingoCallbackManager)
    {
        // A null manager is rejected here, so the tracking methods can use it without checking.
        _flamingoCallbackManager = flamingoCallbackManager ?? throw new ArgumentNullException(nameof(flamingoCallbackManager));
    }

    public async Task TrackLogIn(IUserContext userContext, string userName)
    {
        ThrowIf.Argument.IsNull(userContext, nameof(userContext));
        _flamingoCallbackManager.CheckIsFlamingoVersion();

        await TrackActivityByUserContext(userContext, userName, ActivityType.UserLogin,
            $"{nameof(TrackLogIn)} done");
    }

    public async Task TrackLogOff(IUserContext userContext, string userName)
    {
        ThrowIf.Argument.IsNull(userContext, nameof(userContext));
        _flamingoCallbackManager.CheckIsFlamingoVersion();

        await TrackActivityByUserContext(userContext, userName, ActivityType.UserLogout,
            $"{nameof(TrackLogOff)} done");
    }

    private async Task TrackActivityByUserContext(IUserContext userContext, string userName, ActivityType activityType, string message)
    {
        try
        {
            var configuration = _flamingoCallbackManager.GetFirstConfigurationByCustomerId(userContext.CustomerId);

            // Without a configuration there is no import domain to send to, so the event is logged
            // and dropped.
            if (configuration == null)
            {
                Logger.Error("{ClassName}: No configuration found for azureCustomerId {CustomerId}.", activityType.ToString(nameof(ActivityType)), userContext.CustomerId);
                return;
            }

            // The message names the calling method, for example "TrackLogIn done" for a login.
            var activity = new FlamingoActivityItem(activityType, userName, userContext.SessionId)
            {
                Platform = configuration.MigrationPlatform,
                Message = message
            };
            await _flamingoCallbackManager
               .TrackUserActivityAsync(configuration.ImportDomain, activity);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Error in {nameof(TrackActivityByUserContext)}");
        }
    }
}
