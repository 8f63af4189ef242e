/*
 * Holds the settings for a Google Cloud storage connection and shares the IGoogleSettingsParams
 * shape with the other Google settings types.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class GoogleCloudSettingsParams : IGoogleSettingsParams, IPlatformConnectionSettingsParams
{
    public GoogleCloudSettingsParams() { }

    public string BucketName { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
    /// <summary>
    /// The two key paths are nullable and have no default, while the other strings default to
    /// empty.
    /// </summary>
    public string? JsonKeyPath { get; set; }
    public string? PrivateKeyPath { get; set; }
    public string ServiceAccountEmail { get; set; } = string.Empty;
}
