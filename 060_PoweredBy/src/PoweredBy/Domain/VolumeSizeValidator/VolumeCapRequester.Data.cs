using Newtonsoft.Json;
using RestSharp;
using PoweredBy.Common.Models.VolumeCap;

namespace PoweredBy.Domain.VolumeSizeValidator;

public partial class VolumeCapRequester
{
    /// <summary>
    /// Resource on the licence server (the rest client's base address) that answers a domain's
    /// volume cap.
    /// </summary>
    private const string VolumeCapResource = "volumecap";

    /// <summary>
    /// Answers are cached per domain, licence key and platform pair for five minutes. A failed
    /// request throws VolumeCapRequestException (CommunicationError when the server was not
    /// reached, UnexpectedResponse for a non-2xx status or an unreadable body); nothing is cached
    /// then.
    /// </summary>
    public VolumeCapResponse GetVolumeCapData(VolumeCapRequestParameters parameters, bool useCache = true)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        string cacheKey = $"VolumeCap_{parameters.Domain}_{parameters.LicenseKey}_{parameters.ExportPlatform}_{parameters.ImportPlatform}";
        if (useCache)
        {
            VolumeCapResponse cached = _cacheProvider.Get<VolumeCapResponse>(cacheKey);
            if (cached != null)
            {
                return cached;
            }
        }

        var request = new RestRequest(VolumeCapResource, Method.GET);
        request.AddQueryParameter("domain", parameters.Domain);
        request.AddQueryParameter("licenseKey", parameters.LicenseKey);
        request.AddQueryParameter("licenseType", parameters.LicenseType.ToString());
        if (!string.IsNullOrEmpty(parameters.ExportPlatform))
        {
            request.AddQueryParameter("exportPlatform", parameters.ExportPlatform);
        }
        if (!string.IsNullOrEmpty(parameters.ImportPlatform))
        {
            request.AddQueryParameter("importPlatform", parameters.ImportPlatform);
        }

        IRestResponse response = _restClient.Execute(request);
        if (response.ResponseStatus != ResponseStatus.Completed)
        {
            _logger.Error(response.ErrorException, $"Volume cap request for domain {parameters.Domain} failed: {response.ErrorMessage}");
            throw new VolumeCapRequestException(VolumeCapRequestError.CommunicationError);
        }
        if (!IsSuccessful(response.StatusCode))
        {
            _logger.Error($"Volume cap request for domain {parameters.Domain} returned {(int)response.StatusCode}: {response.Content}");
            throw new VolumeCapRequestException(response.StatusCode == System.Net.HttpStatusCode.Forbidden ? VolumeCapRequestError.LicenseIssue : VolumeCapRequestError.UnexpectedResponse);
        }

        VolumeCapResponse volumeCap;
        try
        {
            volumeCap = JsonConvert.DeserializeObject<VolumeCapResponse>(response.Content);
        }
        catch (JsonException ex)
        {
            _logger.Error(ex, $"Volume cap answer for domain {parameters.Domain} could not be read");
            throw new VolumeCapRequestException(VolumeCapRequestError.UnexpectedResponse);
        }
        if (volumeCap == null)
        {
            throw new VolumeCapRequestException(VolumeCapRequestError.UnexpectedResponse);
        }

        _cacheProvider.Add(cacheKey, volumeCap, DateTime.Now.AddMinutes(5));
        return volumeCap;
    }
}
