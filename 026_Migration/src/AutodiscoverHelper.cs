/*
 * Resolves Exchange connection details for a mailbox through autodiscover, using the
 * Independentsoft Exchange client. DiscoverEwsUrl asks an autodiscover endpoint for the Outlook
 * provider settings and returns the EWS URL found there. DiscoverUserSettings first obtains an
 * OAuth access token for the given endpoint and posts to the JSON autodiscover endpoint to learn a
 * redirect URL. It then queries user settings at that URL with the token, passes server details
 * back through ref parameters and returns the ChainAutoDiscover value. BuildCredential, used by
 * both, turns a possibly domain-qualified user name into a NetworkCredential.
 */
using Independentsoft.Exchange.Autodiscover;
using mireza.Common;
using NLog;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using System;
using System.Net;

/// <summary>
/// Holds no instance state: every member shown is static apart from the empty constructor, and only
/// the logger is shared between calls.
/// </summary>
internal sealed class AutodiscoverHelper
{
    public AutodiscoverHelper()
    {

    }

    private static Logger logger = LogManager.GetLogger( ResourceTextLookup.LookupString( -1681634215 ) );
    /// <summary>
    /// Use Independentsoft cross platform autodiscover service to get an EWS url
    /// </summary>
    /// <param name="emailAddress">Email address of user</param>
    /// <param name="user">Account holder</param>
    /// <param name="password">account password</param>
    /// <param name="autoDiscoverUrl">Autodiscover service url</param>
    /// <returns>EWS URL</returns>
    public static string DiscoverEwsUrl( string emailAddress, string user, string password, string autoDiscoverUrl )
    {
        logger.Debug("AutoDiscover URL");
        AutodiscoverService ADservice;
        OutlookProvider outlookProvider;
        ExchangeProtocol _exchangeProtocol;
        // A "DOMAIN\name" user is split so the domain goes into the credential's Domain property
        // rather than the user name.
        NetworkCredential credentials = BuildCredential(user, password);
        ADservice = new AutodiscoverService(autoDiscoverUrl, credentials);
        // This lookup asks for the Exchange 2007 SP1 schema, while DiscoverUserSettings uses 2010
        // SP1 for its user-settings call.
        ADservice.RequestServerVersion = Independentsoft.Exchange.RequestServerVersion.Exchange2007_SP1;
        try
        {
            logger.Debug("AutoDiscover service");
            // Both missing-data branches below throw inside this try, so the catch rewraps them.
            // The final message then carries the generic text twice, once as the prefix and once
            // as the inner message.
            outlookProvider = ADservice.AutodiscoverOutlookProvider( emailAddress );
            if( outlookProvider.Account != null )
            {
                _exchangeProtocol = outlookProvider.Account.ExchangeProtocol;
                if( _exchangeProtocol != null )
                {
                    return _exchangeProtocol.ExchangeWebServiceUrl;
                }
                else
                {
                    throw new ExchangeWSImporterException("Exception during service autodiscovery");
                }
            }
            else
            {
                throw new ExchangeWSImporterException("Exception during service autodiscovery");
            }
        }
        catch( Exception ex )
        {
            // The original exception is logged with its stack before being replaced, because the
            // rethrown exception keeps only its message text.
            logger.Warn( ex, "Exception during service autodiscovery : " + ex.Message );
            throw new ExchangeWSImporterException("Exception during service autodiscovery : " + ex.Message);
        }
    }

    /// <summary>
    /// Use Independentsoft cross platform autodiscover service to get information for
    /// interacting with a users calendar
    /// </summary>
    /// <param name="userEmailAddress">Email address of user</param>
    /// <param name="importingUser">importer account holder</param>
    /// <param name="importerPassword">account password</param>
    /// <returns>ChainAutoDiscover setting from autodiscovery result</returns>
    public static string DiscoverUserSettings( Configuration config
        , string userEmailAddress, string importingUser, string importerPassword, string requestParameter, string exchangeServerAutoDiscoverUrl
        , bool redirected
        , ref string @out_extServerName
        , ref string @out_exServerDN
        , ref string @out_exRequiresSSL
        , ref string @out_exSchemaVersion
        )
    {
        // The token is requested for exchangeServerAutoDiscoverUrl. On the recursive call that
        // argument is the redirect URL, so a fresh token is obtained for the redirected endpoint.
        string accessToken;
        try
        {
            logger.Debug("AutoDiscover");

            accessToken = mireza.Migration.Core.OAuth.Microsoft.MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(config).GetExchangeWebServicesAccessToken(
                new mireza.Migration.Core.OAuth.Microsoft.AuthenticatedServiceConfiguration(config, false)
                { ExchangeUri = new Uri(exchangeServerAutoDiscoverUrl), });
        }
        catch (Exception autodiscoverTokenException)
        {
            // Token failures are logged at Error level and surface to the caller as
            // ExchangeWSImporterException carrying the original message.
            logger.Error( autodiscoverTokenException, "autodiscover token op exception {0}", autodiscoverTokenException.Message);
            throw new ExchangeWSImporterException("Exception during autodiscover token op " + autodiscoverTokenException.Message);

        }
        UserResponse userResponse;
        GetUserSettingsResponse userSettingsResponse;
        string domainName;
        logger.Debug(ResourceTextLookup.LookupString( -1681633737 ), userEmailAddress);
        // The helper carries the access token, so the POST below is sent with it as well as with
        // the importer's user name and password.
        WebRequestHelper webRequestHelper = new WebRequestHelper( config ) { AccessToken = accessToken };
        string redirectUrl = null;
        try
        {
            logger.Debug("AutoDiscover url {0}", config.ExchangeWsAutoDiscoveryUrl);
            // The mailbox address travels in the query string. The only result used afterwards is
            // redirectUrl, which the helper fills through its ref parameter.
            webRequestHelper.MakePostRequest( exchangeServerAutoDiscoverUrl,
                "autodiscover/autodiscover.json",
                //EXO doc states no POST method available
                $"{exchangeServerAutoDiscoverUrl}/autodiscover/autodiscover.json?Email={userEmailAddress}",
                importingUser, importerPassword
                , requestParameter, false, ref redirectUrl, false//throws error false
                , 0);
            logger.Debug( "AutoDiscover redirect Url {0}", redirectUrl );
        }
        catch( Exception adex )
        {
            logger.Warn( adex, "Exception during autodiscover service method autodiscover.json " + adex.Message );
            throw new ExchangeWSImporterException("Exception during autodiscover service method autodiscover.json " + adex.Message);
        }

        // Without a redirect URL there is no endpoint for the settings query, so the method fails
        // rather than guessing one.
        if( redirectUrl !=null)
        {
            logger.Debug("AutoDiscover service execute");
            // The redirected service gets both basic credentials and the bearer token, and follows
            // HTTP redirects on its own.
            var instanceCredentials = BuildCredential(importingUser, importerPassword);
            var instanceAutodiscoverService = new AutodiscoverService( redirectUrl, instanceCredentials );
            instanceAutodiscoverService.RequestServerVersion = Independentsoft.Exchange.RequestServerVersion.Exchange2010_SP1;
            instanceAutodiscoverService.AllowAutoRedirect = true;
            instanceAutodiscoverService.AccessToken = accessToken;
            logger.Debug( "AutoDiscover user settings " );
            // Six settings are requested. Only the four server values and ChainAutoDiscover are
            // read back below, while the display name appears only in the debug loop.
            userSettingsResponse = instanceAutodiscoverService.GetUserSettings( userEmailAddress, new System.Collections.Generic.List<UserSettingName>( )
            { UserSettingName.ChainAutoDiscover, UserSettingName.UserDisplayName, UserSettingName.ExternalMailboxServer, UserSettingName.ExternalMailboxServerDN, UserSettingName.ExternalMailboxServerRequiresSSL, UserSettingName.ExchangeSchemaVersion } );
            // One address was asked for, so one response is expected. Any other count skips all
            // handling and ends at the null return below.
            if( userSettingsResponse.UserResponses.Count == 1 )
            {
                logger.Debug("AutoDiscover handling response " );
                userResponse = userSettingsResponse.UserResponses[ 0 ];
                logger.Debug<ErrorCode>("AutoDiscover error code " , userResponse.ErrorCode);
                logger.Debug("AutoDiscover error message " , userResponse.ErrorMessage );
                logger.Debug("AutoDiscover redirect target " , userResponse.RedirectTarget );
                if( userResponse.UserSettings != null )
                {
                    logger.Debug( "AutoDiscover user settings discovered" );
                    foreach( UserSetting setting in userResponse.UserSettings )
                    {
                        if ( setting != null )
                        {
                            logger.Debug("AutoDiscover user setting \'{0}\' : \'{1}\'",setting.Name, setting.Value );
                        }
                    }
                }
                // An address redirect is followed by recursing with the redirect target as the
                // mailbox and redirectUrl as the endpoint. Passing true stops a second redirect:
                // on that call a RedirectAddress code falls through to the error check and throws.
                if( userResponse.ErrorCode == ErrorCode.RedirectAddress && !redirected )
                {
                    logger.Debug("AutoDiscover redirect to new Url {0}", userResponse.RedirectTarget );
                    return DiscoverUserSettings( config, userResponse.RedirectTarget, importingUser, importerPassword, requestParameter, redirectUrl
                        , true//local redirect process only once
                        , ref out_extServerName
                        , ref out_exServerDN
                        , ref out_exRequiresSSL
                        , ref out_exSchemaVersion
                    );
                }
                else
                {
                    // Any other non-success code ends discovery with a plain Exception whose
                    // message is the code name. It is not wrapped in ExchangeWSImporterException.
                    if( userResponse.ErrorCode != ErrorCode.NoError )
                    {
                        throw new Exception( userResponse.ErrorCode.ToString( ) );
                    }
                    UserSetting setting;

                    //autodiscover.xml
                    //https://msdn.microsoft.com/en-us/library/office/jj900169(v=exchg.150).aspx
                    if( userResponse.UserSettings != null )
                    {
                        // Each ref output is overwritten only when its setting came back, so a
                        // missing setting leaves the caller's earlier value in place.
                        setting = userResponse.UserSettings[ UserSettingName.ExternalMailboxServer ];
                        if ( setting != null )
                        {
                            out_extServerName = setting.Value;
                        }
                        setting = userResponse.UserSettings[ UserSettingName.ExternalMailboxServerDN ];
                        if ( setting != null )
                        {
                            out_exServerDN = setting.Value;
                        }
                        setting = userResponse.UserSettings[ UserSettingName.ExternalMailboxServerRequiresSSL ];
                        if ( setting != null )
                        {
                            out_exRequiresSSL = setting.Value;
                        }
                        setting = userResponse.UserSettings[ UserSettingName.ExchangeSchemaVersion ];
                        if ( setting != null )
                        {
                            out_exSchemaVersion = setting.Value;
                        }
                    }
                    // ChainAutoDiscover is the one required result; when it is absent the method
                    // throws instead of returning.
                    setting = userResponse.UserSettings[ UserSettingName.ChainAutoDiscover ];
                    if ( setting == null )
                    {
                        throw new ExchangeWSImporterException( "Exception during service discovery");
                    }
                    domainName = userResponse.UserSettings[ UserSettingName.ChainAutoDiscover ].Value;
                    logger.Debug("AutoDiscover url {0}", domainName );
                    return domainName;
                }
            }
            // Reached only when the response count is not exactly one, so callers must handle a
            // null result.
            return null;
        }
        else
        {
            // Logged as a warning before throwing, so the failure also appears in the log when the
            // caller handles the exception.
            logger.Warn("AutoDiscover service returned no redirect URL");
            throw new ExchangeWSImporterException( "AutoDiscover service returned no redirect URL" );
        }
    }
    /// <summary>
    /// Example: "CORP\name" has two parts, giving user "name" in domain "CORP". "a\b\c" splits into
    /// three parts, so the whole string stays the user name with no domain, exactly as for a name
    /// without a backslash.
    /// </summary>
    public static NetworkCredential BuildCredential( string userName, string password )
    {
        NetworkCredential networkCredential;string[ ] parts;
        if( userName.Contains( "\\" ) )
        {
            parts = userName.Split( '\\' );
            if( parts.Length == 2 )
            {
                networkCredential = new NetworkCredential( parts[ 1 ], password, parts[ 0 ] );
            }
            else
            {
                networkCredential = new NetworkCredential( userName, password );
            }
        }
        else
        {
            networkCredential = new NetworkCredential( userName, password );
        }
        return networkCredential;

    }
}
