/*
 * Requests volume cap data, or just the volume state, for given parameters, using the cache unless
 * useCache is false.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Models.VolumeCap;

namespace PoweredBy.Domain.VolumeSizeValidator
{
    public interface IVolumeCapRequester
    {
        VolumeCapResponse GetVolumeCapData(VolumeCapRequestParameters parameters, bool useCache = true);

        VolumeCapState GetVolumeState(VolumeCapRequestParameters parameters, bool useCache = true);
    }
}
