using System;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using mireza.Migration.Core;
using Newtonsoft.Json;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;

namespace PoweredBy.Domain.Flamingo;

/// <summary>
/// Sends the callbacks and activities to the hosting portal (Flamingo) as JSON posts under the
/// address the setting FlamingoCallbackUrl gives (appSetting, else the environment variable of that
/// name). An installation without that address is no Flamingo version: CheckIsFlamingoVersion
/// throws there, and nothing is sent.
/// </summary>
public class FlamingoCallbackManager : IFlamingoCallbackManager
{
    public const string CallbackUrlSetting = "FlamingoCallbackUrl";

    private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    private readonly IConfigurationRepository _configurationRepository;

    public FlamingoCallbackManager(IConfigurationRepository configurationRepository)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
    }

    private static string BaseUrl => (ConfigurationManager.AppSettings[CallbackUrlSetting] ?? Environment.GetEnvironmentVariable(CallbackUrlSetting))?.TrimEnd('/');

    public void CheckIsFlamingoVersion() => RequireBaseUrl();

    private static string RequireBaseUrl()
    {
        var url = BaseUrl;
        if (string.IsNullOrWhiteSpace(url))
            throw new InvalidOperationException($"This installation is not a Flamingo version ({CallbackUrlSetting} is not set).");
        return url;
    }

    /// <summary>The customer's earliest created configuration, or null when he has none.</summary>
    public Configuration GetFirstConfigurationByCustomerId(Guid customerId)
    {
        var entry = _configurationRepository.GetConfigurationsByCustomer(customerId)?.OrderBy(e => e.CreatedOn).FirstOrDefault();
        return entry == null ? null : ConfigurationUtils.DeserializeConfiguration(entry.Configuration, entry.Id, true);
    }

    public Task FlamingoAddressCallbackAsync(string hostName) => PostAsync("address", new { APIAddress = hostName });

    public Task FlamingoMultiServerAddressCallbackAsync(bool isPrimary, string hostName, bool windowsUpdateDisabled, bool windowsDefenderInstalled) =>
        PostAsync("servers", new { APIAddress = hostName, IsPrimary = isPrimary, WindowsUpdateDisabled = windowsUpdateDisabled, WindowsDefenderInstalled = windowsDefenderInstalled });

    public Task TrackUserActivityAsync(string domain, FlamingoActivityItem activityItem) => PostAsync($"domains/{Uri.EscapeDataString(domain ?? string.Empty)}/activities", activityItem);

    public Task TrackInfrastructureActivityAsync(FlamingoInfrastructureActivityItem activityItem) => PostAsync("infrastructure", activityItem);

    public Task InviteSharedUser(string domain, InviteSharedUserModel user) => PostAsync($"domains/{Uri.EscapeDataString(domain ?? string.Empty)}/sharedusers/invite", user);

    public Task BlockSharedUser(string domain, BlockSharedUserModel user) => PostAsync($"domains/{Uri.EscapeDataString(domain ?? string.Empty)}/sharedusers/block", user);

    private static async Task PostAsync(string path, object body)
    {
        var url = RequireBaseUrl();
        using (var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))
        using (var response = await Client.PostAsync(url + "/" + path, content).ConfigureAwait(false))
        {
            response.EnsureSuccessStatusCode();
        }
    }
}
