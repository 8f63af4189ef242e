/*
 * Records user activity asynchronously: configuration steps, log-in, log-off, and the status of
 * importing items from a file.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.Web.Helpers
{
    using PoweredBy.Common.User;
    using Domain.Flamingo;

    public interface IFlamingoWebActivityTracker
    {
        Task TrackConfigurationStep(ActivityType activityType);

        Task TrackLogIn(UserInfo userInfo);

        Task TrackLogOff(UserInfo userInfo);

        Task TrackImportItemsFromFile(UserInfo userinfo, Status status);
    }
}
