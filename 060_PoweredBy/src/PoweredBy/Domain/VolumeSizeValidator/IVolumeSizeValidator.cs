/*
 * Watches volume caps per migration id: StartWatch begins watching with request parameters,
 * StopWatch ends it, GetState reads the current state, and OnStatusChanged reports changes.
 * GetVolumeCap fetches a cap on demand, retrying and using the cache unless told not to.
 */
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Models.VolumeCap;

namespace PoweredBy.Domain.VolumeSizeValidator
{
    public interface IVolumeSizeValidator : IDisposable
    {
        event EventHandler<VolumeStatusChangedEventArgs> OnStatusChanged;

        VolumeCapResponse GetVolumeCap(VolumeCapRequestParameters parameters, bool useRetry = true, bool useCache = true);

        Task StartWatch(string migrationId, VolumeCapRequestParameters parameters);

        void StopWatch(string migrationId);

        VolumeCapState GetState(string migrationId);
    }
}
namespace PoweredBy.Domain.VolumeSizeValidator
{
    public enum VolumeCapRequestError
    {
        UnexpectedResponse,
        CommunicationError,
        LicenseIssue  // the volume cap server refused the request for the licence (403)
    }
}
