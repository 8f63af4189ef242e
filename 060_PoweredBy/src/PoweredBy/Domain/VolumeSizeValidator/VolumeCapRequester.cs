/*
 * Turns a volume cap reading for a domain into a VolumeCapState with a usage percentage and a
 * status band. GetVolumeState gets the account's document size and cap from GetVolumeCapData,
 * optionally cached, and then classifies the usage. The constructor keeps the cache provider and
 * REST client as fields and rejects null for either. Any exception while reading or classifying is
 * logged and reported as an Error status instead of propagating.
 */
using System.Net;
using NLog;
using RestSharp;
using PoweredBy.Common;
using PoweredBy.Common.Models.VolumeCap;
using mireza.Common;

namespace PoweredBy.Domain.VolumeSizeValidator;

public partial class VolumeCapRequester : IVolumeCapRequester
{
    private static readonly Logger _logger = LogManager.GetLogger(nameof(VolumeCapRequester));
    private readonly ICacheProvider _cacheProvider;
    private IRestClient _restClient;

    public VolumeCapRequester(ICacheProvider cacheProvider, IRestClient restClient)
    {
        _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
        _restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
    }

    public MelveVia.Grpc.Common.Models.VolumeCapState GetVolumeState(VolumeCapRequestParameters parameters, bool useCache = true)
    {
        MelveVia.Grpc.Common.Models.VolumeCapState state = new();
        try
        {
            // The status stays UnableToCalculate when the account is not capped or CapSize is zero
            // or less. Sizes and flags are still copied into the state below.
            MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus status = MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.UnableToCalculate;
            VolumeCapResponse volumeCapData = GetVolumeCapData(parameters, useCache);
            if (volumeCapData.Capped && volumeCapData.CapSize > 0)
            {
                // The size is divided by one hundredth of the cap and rounded to two decimals.
                // With a cap of 1000: size 850 gives 85.0 (Over80), 1050 gives 105.0 (Over110),
                // and 1200 gives 120.0 (OverTolerance).
                double percentage = Math.Round(volumeCapData.SizeDocuments / (volumeCapData.CapSize * 0.01), 2);
                state.UsedPercentage = (float)percentage;
                // Below the cap the band is Below80 or Over80, split at 80. At or above the cap,
                // under 110 is Over110 and 110 or more is OverTolerance. The thresholds compare
                // the rounded float value.
                if (volumeCapData.SizeDocuments < volumeCapData.CapSize)
                {
                    _logger.Debug($"Capped account has not yet reached cap, size: {volumeCapData.SizeDocuments} and cap: {volumeCapData.CapSize} for domain: {parameters.Domain}");
                    if (state.UsedPercentage >= 80)
                    {
                        _logger.Debug($"Capped account has reached 80% of cap, size: {volumeCapData.SizeDocuments} and cap: {volumeCapData.CapSize} for domain: {parameters.Domain}");
                        status = MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.Over80;
                    }
                    else
                    {
                        status = MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.Below80;
                    }
                }
                else if (state.UsedPercentage < 110)
                {
                    _logger.Debug($"Capped account has reached cap, size: {volumeCapData.SizeDocuments} and cap: {volumeCapData.CapSize} for domain: {parameters.Domain}");
                    status = MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.Over110;
                }
                else
                {
                    _logger.Debug($"Capped account is critical over tolerance cap, size: {volumeCapData.SizeDocuments} and cap: {volumeCapData.CapSize} for domain: {parameters.Domain}");
                    status = MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.OverTolerance;
                }
            }
            state.Status = status;
            state.SizeDocuments = volumeCapData.SizeDocuments;
            state.Capped = volumeCapData.Capped;
            state.CapSize = volumeCapData.CapSize;
            // The license type comes from the request parameters, not from the cap response.
            state.LicenseType = parameters.LicenseType;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error occured while checking local migration's volume cap...");
            // Only Status is overwritten here. Fields assigned before the exception, such as
            // UsedPercentage, keep their values.
            state.Status = MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.Error;
        }
        return state;
    }

    /// <summary>
    /// True for codes 200 through 299 inclusive; for example, 204 passes and 304 fails.
    /// </summary>
    private bool IsSuccessful(HttpStatusCode statusCode) => ((int)statusCode) >= 200 && ((int)statusCode) <= 299;
}
