/*
 * Holds the settings for a Google Takeout connection. It has the Google Cloud fields plus
 * TakeoutPrefix, with nullable key paths and empty-string defaults for the other strings.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class GoogleTakeoutSettingsParams : IGoogleSettingsParams, IPlatformConnectionSettingsParams
{
    public GoogleTakeoutSettingsParams() { }

    public string BucketName { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
    public string? JsonKeyPath { get; set; }
    public string? PrivateKeyPath { get; set; }
    public string ServiceAccountEmail { get; set; } = string.Empty;
    public string TakeoutPrefix { get; set; } = string.Empty;
}
