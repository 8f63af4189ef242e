namespace mireza.Migration.Core.LicenseV2
{
    /// <summary>
    /// Body of a request to the licence service's data endpoint (ServerLicenseVerifier.DataEndpoint),
    /// sent as camel-case JSON. Nothing in this tree builds one yet, so it carries no fields.
    /// </summary>
    public class DataRequest
    {
    }
}
