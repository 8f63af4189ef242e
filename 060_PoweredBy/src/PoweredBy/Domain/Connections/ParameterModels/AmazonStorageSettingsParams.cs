/*
 * Holds the settings for an Amazon storage connection. Every string property starts as empty
 * rather than null, so an unset value reads as empty.
 */
namespace PoweredBy.Domain.Connections.ParameterModels;

public class AmazonStorageSettingsParams : IPlatformConnectionSettingsParams
{
    public AmazonStorageSettingsParams() { }

    public string AccessKey { get; set; } = string.Empty;
    public string BucketName { get; set; } = string.Empty;
    public string BucketRegion { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public string SecretKey { get; set; } = string.Empty;
}
