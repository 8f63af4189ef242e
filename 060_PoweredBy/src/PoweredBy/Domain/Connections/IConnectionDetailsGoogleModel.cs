/*
 * Google connection settings. Unlike IGoogleSettingsParams, the email property here is named
 * ServiceAccountEmailAddress.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections
{
    public interface IConnectionDetailsGoogleModel
    {
        string DomainName { get; set; }
        GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
        string JsonKeyPath { get; set; }
        string PrivateKeyPath { get; set; }
        string ServiceAccountEmailAddress { get; set; }
    }
}
