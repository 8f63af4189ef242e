/*
 * Connects platform connections to Microsoft Entra ID tenants. It gets Microsoft Graph tokens by
 * device code flow or by authorization code exchange, checks a token against the tenant's verified
 * domains, and starts PowerShell functions that create certificate-based or delegated
 * applications. Connection settings live encrypted on the platform connection entry, so each
 * method that changes them follows one cycle: load by id, decrypt, deserialize to
 * ConnectionDetailsOfficeModel, modify, re-encrypt and Update. Tokens are stored through the auth
 * data repository or the Graph token provider under a key from
 * ObtainGraphAccessTokenParametersDelegated.BuildKey. The device flow token is saved and read back
 * with the same key fields, which is how CreateAzureAdDelegatedApplication finds a usable Graph
 * token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Services;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.Core.OAuth.MicrosoftGraph;
using mireza.Migration.Core.PowerShell;
using mireza.Migration.ExchangeWS.PowerShell;
using mireza.Migration.Microsoft;
using mireza.Migration.Microsoft.Models;
using mireza.Migration.PowerShell.Scripts;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.AzureActiveDirectory.Models;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.Exceptions;
using PoweredBy.Domain.Interfaces;
using AuthDataEntry = mireza.Migration.Core.SqlDatabase.Models.AuthDataEntry;
using IAuthDataRepository = mireza.Migration.Core.SqlDatabase.Interfaces.IAuthDataRepository;
using InstanceHelper = mireza.Common.InstanceHelper;
using StringUtil = mireza.Common.StringUtil;
using System.Net.Http.Headers;
using mireza.Migration.Core.SqlDatabase.Interfaces;

namespace PoweredBy.Domain.AzureActiveDirectory
{
    public partial class AzureAdService : IAzureAdService
    {
        /// <summary>
        /// Base error text for a failed token exchange. BuildTokenExchangeErrorMessage falls back
        /// to it whenever the response body gives nothing better, and the certificate hint is
        /// appended to it.
        /// </summary>
        private const string ExchangeTokenExchangeFailureBaseMessage = "Unable to exchange the authorization code for an access token with Microsoft Entra ID.";

        /// <summary>
        /// Timeout given to both PowerShell functions this service starts: certificate app creation
        /// and delegated app creation.
        /// </summary>
        private readonly TimeSpan _defaultTimeout = TimeSpan.FromMinutes(5);
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IToolsService _toolsService;
        private readonly ILogger<AzureAdService> _logger;
        private readonly IMicrosoftGraphTokenProvider _microsoftGraphTokenProvider;
        private readonly IAuthDataRepository _authDataRepository;
        private readonly IConnectionFactory _connectionFactory;
        private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
        private readonly IExchangePowershellUtil _exchangePowershellUtil;
        private readonly IPlatformConnectionRepository _platformConnectionRepository;
        private readonly IConnectionEncryption _connectionEncryption;
        private readonly IPlatformConnectionFilesManager _platformConnectionFilesManager;

        public AzureAdService(
            IStorageLocationManager storageLocationManager,
            IUserInfoProvider userInfoProvider,
            IToolsService toolsService,
            ILogger<AzureAdService> logger,
            IPlatformConnectionRepository platformConnectionRepository,
            IMicrosoftGraphTokenProvider microsoftGraphTokenProvider,
            IConnectionFactory connectionFactory,
            IConnectionConfigurationHelper connectionConfigurationHelper,
            IExchangePowershellUtil exchangePowershellUtil,
            IRepositoryFactory repositoryFactory,
            IConnectionEncryption connectionEncryption,
            IPlatformConnectionFilesManager platformConnectionFilesManager)
        {
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
            _microsoftGraphTokenProvider = microsoftGraphTokenProvider ?? throw new ArgumentNullException(nameof(microsoftGraphTokenProvider));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            _exchangePowershellUtil = exchangePowershellUtil ?? throw new ArgumentNullException(nameof(exchangePowershellUtil));
            _connectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
            _platformConnectionFilesManager = platformConnectionFilesManager ?? throw new ArgumentNullException(nameof(platformConnectionFilesManager));
            // The auth data repository is not injected but built here from the connection
            // factory's connection string and the current instance id. GetGraphToken uses the same
            // connection string and instance id when it reads tokens.
            _authDataRepository = (repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory)))
                                  .BuildAuthDataRepository(connectionFactory.ConnectionString, InstanceHelper.GetInstanceId());
        }

        /* https://docs.microsoft.com/en-us/azure/active-directory/develop/reference-aadsts-error-codes#aadsts700025 */
        private static readonly int[] ClientCertificateNotRegisteredErrorCodes = [7000215, 700016, 700027];

        /// <summary>
        /// Matches a GUID-shaped id (8-4-4-4-12 hex digits), optionally in square brackets and with
        /// any leading whitespace. SummarizeMicrosoftErrorDescription uses it to strip ids left
        /// inside the message text.
        /// </summary>
        private static readonly Regex TraceIdentifierRegex = new Regex(@"\s*\[?[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}\]?", RegexOptions.Compiled);


        /// <summary>
        /// The token is validated against the domain before the connection is loaded. Any exception
        /// from ValidateTokenThrow stops the call early: a non-200 Graph reply, not exactly one
        /// tenant, or a domain that is not verified. The return value is the id of the started
        /// PowerShell function, not the application.
        /// </summary>
        public string CreateAzureAdApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string graphToken, string domain)
        {
            ThrowIf.Argument.IsNegativeOrZero(platformConnectionId, nameof(platformConnectionId));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            ThrowIf.Argument.IsEmpty(graphToken, nameof(graphToken));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            // The AzureAD PowerShell modules need a 64-bit process; this is checked before any
            // HTTP call to Graph.
            if (!Environment.Is64BitProcess)
            {
                throw new AzureAdException("PowerShell process is not running in 64 bit process. Cannot execute AzureAD PowerShell modules.");
            }

            ValidateTokenThrow(graphToken, domain, azureEnvironment);

            var connEntry = _platformConnectionRepository.GetById(platformConnectionId);
            if (connEntry == null)
            {
                throw new InvalidOperationException($"Platform connection with id {platformConnectionId} could not be found.");
            }
            // Any connection type other than GoogleWorkspace counts as Office 365 here. The flag
            // becomes the "use Graph access token provider" context parameter of the script.
            var of365 = connEntry.ConnectionType != DataAccess.Models.PlatformConnectionTypeEntry.GoogleWorkspace;
            return ExecuteCreateAppCommand(platformConnectionId, graphToken, domain, azureEnvironment, of365);
        }

        /// <summary>
        /// Unlike CreateAzureAdApplication, the Graph token is not passed in but read from storage
        /// for the connection. A device flow sign-in through GenerateGraphTokenFromDeviceFlow must
        /// therefore have saved one first. GoogleWorkspace connections are rejected before the
        /// 64-bit check.
        /// </summary>
        public string CreateAzureAdDelegatedApplication(int platformConnectionId, AzureEnvironment azureEnvironmentId, string redirectUris)
        {
            ThrowIf.Argument.IsNegativeOrZero(platformConnectionId, nameof(platformConnectionId));
            ThrowIf.Argument.IsEmpty(redirectUris, nameof(redirectUris));

            var platformConnection = _platformConnectionRepository.GetById(platformConnectionId);
            if (platformConnection == null)
            {
                throw new InvalidOperationException($"Platform connection with id {platformConnectionId} could not be found.");
            }

            if (platformConnection.ConnectionType == DataAccess.Models.PlatformConnectionTypeEntry.GoogleWorkspace)
            {
                throw new UnsupportedConnectionTypeException($"{nameof(AzureAdService)}.{nameof(CreateAzureAdDelegatedApplication)}");
            }

            if (!Environment.Is64BitProcess)
            {
                throw new AzureAdException("PowerShell process is not running in 64 bit process. Cannot execute AzureAD PowerShell modules.");
            }

            // GetGraphToken also returns the connection's Domain, which must be a verified domain
            // of the token's tenant.
            var graphToken = GetGraphToken(platformConnectionId, out var domain);
            if (string.IsNullOrEmpty(graphToken))
            {
                throw new AzureAdException("Graph token returned empty value.");
            }

            // ValidateToken turns every exception into false, so any failed check, a network error
            // included, is reported as a domain mismatch.
            if (!ValidateToken(graphToken, domain, azureEnvironmentId))
            {
                throw new AzureAdException("Domain from certificate and domain form connection configuration did not match. Unable to create application.");
            }

            return ExecuteCreateDelegatedAppCommand(platformConnectionId, azureEnvironmentId, graphToken, redirectUris);
        }

        /// <summary>
        /// Completes the device code flow started by GenerateUserCodeAndDeviceToken. It posts the
        /// device code to the common token endpoint of the chosen environment and requires both an
        /// access and a refresh token in the reply. It then saves the whole reply for the
        /// connection and returns only the access token. Every HTTP step blocks on .Result.
        /// </summary>
        public string GenerateGraphTokenFromDeviceFlow(int connectionId, AzureEnvironment azureEnvironment, string deviceCode, bool isImport)
        {
            ThrowIf.Argument.IsNegativeOrZero(connectionId, nameof(connectionId));
            ThrowIf.Argument.IsEmpty(deviceCode, nameof(deviceCode));

            _logger.LogInformation("GenerateGraphTokenFromDeviceFlow - Generating graph token.");
            string result;
            DeviceFlowTokenResponse token;

            using var httpClient = new HttpClient();
            // UrlForDeviceTokenAcquisition ends in a slash, so this gives the login host followed
            // by common/oauth2/v2.0/token. An environment outside the handled cases throws
            // ArgumentOutOfRangeException.
            var uri = new Uri(UrlForDeviceTokenAcquisition(azureEnvironment) + "common/oauth2/v2.0/token");
            var content = new StringContent("grant_type=urn:ietf:params:oauth:grant-type:device_code" + "&client_id=" + ObtainGraphAccessTokenParametersApplicationAndUserDelegates.DevicePowershellEnterpriseClientId + "&scope=User.Read+User.ReadBasic.All+Mail.ReadWrite+MailboxSettings.Read+MailboxSettings.ReadWrite+Calendars.ReadWrite+Contacts.ReadWrite+Directory.Read.All+Files.Read+Files.ReadWrite+Group.Read.All+Group.ReadWrite.All+GroupMember.Read.All+Notes.Read+Notes.ReadWrite+Sites.Read.All+Sites.ReadWrite.All+Tasks.ReadWrite+Directory.Read.All+Directory.AccessAsUser.All+Member.Read.Hidden+Notes.Read.All+People.Read+User.Read.All+EWS.AccessAsUser.All+ChannelMessage.Send+ChannelMessage.Read.All+Chat.Create+Chat.ReadWrite+Channel.Delete.All+Channel.ReadBasic.All+ChannelSettings.ReadWrite.All+Reports.Read.All+User.ReadWrite.All+Team.Create+Team.ReadBasic.All+TeamSettings.ReadWrite.All+TeamsAppInstallation.ReadWriteForUser+TeamsTab.ReadWrite.All+PrintJob.ReadBasic.All+PrintJob.ReadWriteBasic.All+WindowsUpdates.ReadWrite.All&device_code=" + deviceCode, Encoding.UTF8, "application/x-www-form-urlencoded");
            // The body is read whatever the status code, so failures are detected only from the
            // body text below.
            result = httpClient.PostAsync(uri, content).Result.Content.ReadAsStringAsync().Result;

            // The specified value of the device_code parameter is not valid. (7000222)
            if (result.Contains("7000222"))
            {
                // The checks are plain substring matches on the raw body, in this order. The
                // invalid device code error comes first and raises the not-authorized exception,
                // which callers can tell apart from the general failures below.
                throw new AzureAdNotAuthorizedException("Unable to get login token from Microsoft Entra ID. Please try again.");
            }
            // Any other JSON error field gives a general failure without the body. Contains is
            // case-sensitive, so the "aadsts" check below only catches the lowercase form, and
            // only that branch appends the body to the message.
            if (result.Contains(@"""error"""))
            {
                throw new AzureAdException("Unable to get login token from Microsoft Entra ID. Please try again.");
            }
            if (result.Contains("aadsts"))
            {
                throw new AzureAdException("Unable to get login token from Microsoft Entra ID. Please try again." + result);
            }

            // A body that deserializes to null, or that lacks either the access or the refresh
            // token, fails with the same message. Only the raw response string, not this parsed
            // object, is passed on for saving.
            token = JsonConvert.DeserializeObject<DeviceFlowTokenResponse>(result);
            if (string.IsNullOrEmpty(token?.AccessToken))
            {
                throw new AzureAdException("Unable to get login token from Microsoft Entra ID. Please try again.");
            }

            if (string.IsNullOrEmpty(token?.RefreshToken))
            {
                throw new AzureAdException("Unable to get login token from Microsoft Entra ID. Please try again.");
            }

            // The token is saved under the same key fields GetGraphToken reads: device client id,
            // empty secret, the connection's Domain and the settings' environment. That is how
            // CreateAzureAdDelegatedApplication later finds this token.
            UploadRefreshTokenFromDeviceFlow(result, connectionId);
            return token.AccessToken;
        }


        /// <summary>
        /// First half of the device code flow. It asks the environment's devicecode endpoint for a
        /// user code and a device code, and adds the URL of the page where the code is entered. The
        /// returned DeviceCode is the value GenerateGraphTokenFromDeviceFlow expects.
        /// </summary>
        public DeviceFlowResponse GenerateUserCodeAndDeviceToken(AzureEnvironment azureEnvironment)
        {
            _logger.LogInformation("GenerateUserCodeAndDeviceToken - Generating user code and device code.");
            using var httpClient = new HttpClient();
            var uri = new Uri(UrlForDeviceTokenAcquisition(azureEnvironment) + "common/oauth2/v2.0/devicecode");
            var content = new StringContent("client_id=" + ObtainGraphAccessTokenParametersApplicationAndUserDelegates.DevicePowershellEnterpriseClientId + "&scope=User.Read" + "%20User.ReadBasic.All" + "%20Mail.ReadWrite" + "%20MailboxSettings.Read" + "%20MailboxSettings.ReadWrite" + "%20Calendars.ReadWrite" + "%20Contacts.ReadWrite" + "%20Directory.Read.All" + "%20Files.Read" + "%20Files.ReadWrite" + "%20Group.Read.All" + "%20Group.ReadWrite.All" + "%20GroupMember.Read.All" + "%20Notes.Read" + "%20Notes.ReadWrite" + "%20Sites.Read.All" + "%20Sites.ReadWrite.All" + "%20Tasks.ReadWrite" + "%20Directory.Read.All" + "%20Directory.AccessAsUser.All" + "%20Member.Read.Hidden" + "%20Notes.Read.All" + "%20People.Read" + "%20User.Read.All" + "%20EWS.AccessAsUser.All" + "%20ChannelMessage.Send" + "%20ChannelMessage.Read.All" + "%20Chat.Create" + "%20Chat.ReadWrite" + "%20Channel.Delete.All" + "%20Channel.ReadBasic.All" + "%20ChannelSettings.ReadWrite.All" + "%20Reports.Read.All" + "%20User.ReadWrite.All" + "%20Team.Create" + "%20Team.ReadBasic.All" + "%20TeamSettings.ReadWrite.All" + "%20TeamsAppInstallation.ReadWriteForUser" + "%20TeamsTab.ReadWrite.All" + "%20PrintJob.ReadBasic.All" + "%20PrintJob.ReadWriteBasic.All" + "%20Sites.FullControl.All" + "%20Notes.Create" + "%20Notes.ReadWrite.All" + "%20InformationProtectionPolicy.Read" + "%20WindowsUpdates.ReadWrite.All", Encoding.UTF8, "application/x-www-form-urlencoded");
            var contentResult = httpClient.PostAsync(uri, content).Result;
            // A non-success status throws HttpRequestException here, before the body is read or
            // deserialized.
            contentResult.EnsureSuccessStatusCode();

            // A null deserialization result throws here, so the null-conditional checks below only
            // guard the properties.
            var response = JsonConvert.DeserializeObject<DeviceFlowResponse>(contentResult.Content.ReadAsStringAsync().Result) ?? throw new AzureAdException($"Cannot deserialize http response.");
            // UrlForDeviceFlow throws for AzureChina. A China request therefore fails here even
            // though the devicecode call above already succeeded against the China login host.
            response.UrlDeviceFlow = UrlForDeviceFlow(azureEnvironment);

            // A missing user code or device code counts as failure even though the HTTP call
            // succeeded.
            if (string.IsNullOrEmpty(response?.UserCode) || string.IsNullOrEmpty(response?.DeviceCode))
            {
                throw new AzureAdException("Generating user and device code failed. Please try again.");
            }

            _logger.LogInformation("GenerateUserCodeAndDeviceToken - User code and device code generated.");
            return response;
        }


        /// <summary>
        /// Builds the browser sign-in link for the delegated app. It always points at the common
        /// authorize endpoint of the public login host and uses prompt=consent, so the listed
        /// scopes are offered for consent on every sign-in. The state model is serialized to JSON
        /// and sent as the state parameter, which comes back with the code to the redirect URI.
        /// </summary>
        public string GenerateOAuth2Link(int connectionId, string microsoftGraphClientIdDelegated, string redirectUri, object stateModel)
        {
            ThrowIf.Argument.IsNegativeOrZero(connectionId, nameof(connectionId));
            ThrowIf.Argument.IsEmpty(microsoftGraphClientIdDelegated, nameof(microsoftGraphClientIdDelegated));
            ThrowIf.Argument.IsEmpty(redirectUri, nameof(redirectUri));
            ThrowIf.Argument.IsNull(stateModel, nameof(stateModel));

            var stateEncoded = JsonConvert.SerializeObject(stateModel);
            return $"https://login.microsoftonline.com/common/oauth2/v2.0/authorize?" +
                   $"response_type=code&client_id={microsoftGraphClientIdDelegated}&" +
                   $"prompt=consent&redirect_uri={redirectUri}&" +
                   $"scope=Group.Read.All+Directory.AccessAsUser.All+User.Read.All+Files.Read.All+Directory.Read.All&" +
                   $"state={stateEncoded}";
        }

        /// <summary>
        /// Exchanges an authorization code for tokens using the delegated client id and secret from
        /// the connection settings. It stores the raw token JSON in the auth data repository and
        /// records the entry's key in the settings. Only HttpRequestException is wrapped;
        /// repository, decryption and JSON errors propagate unchanged.
        /// </summary>
        public async Task FetchAndUploadAuthCode(
            string code,
            int connectionId,
            string redirectUri
        )
        {
            ThrowIf.Argument.IsEmpty(code, nameof(code));
            ThrowIf.Argument.IsNegativeOrZero(connectionId, nameof(connectionId));
            ThrowIf.Argument.IsEmpty(redirectUri, nameof(redirectUri));

            try
            {
                // get delegated app secret for the connectionId
                var entry = _platformConnectionRepository.GetById(connectionId);
                if (entry == null)
                {
                    throw new InvalidOperationException($"Platform connection with id {connectionId} could not be found.");
                }

                // The delegated client id, secret, DomainName and environment used below all come
                // from these decrypted settings.
                var entryDecrypted = _connectionEncryption.Decrypt(entry.Settings);
                var settings = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(entryDecrypted) ?? throw new InvalidCastException("Unable to cast BaseOfficeConnectionModel");
                // At most 4 attempts. A failure that is not transient, or any failure on the last
                // attempt, throws at once.
                const int retryCount = 4;
                string tokenResponse = string.Empty;
                using var httpClient = new HttpClient();

                for (var attempt = 1; attempt <= retryCount; attempt++)
                {
                    // The token endpoint is tenant-specific: login host, then DomainName, then
                    // /oauth2/v2.0/token; DomainName contoso.com gives a path of
                    // contoso.com/oauth2/v2.0/token. A new request message is built each attempt
                    // because HttpClient refuses to send the same HttpRequestMessage twice.
                    using var body = new HttpRequestMessage(HttpMethod.Post, string.Format("{0}/oauth2/v2.0/token", UrlForDeviceTokenAcquisition(settings.AzureEnvironment) + settings.DomainName));
                    var content = new[]
                    {
                        new KeyValuePair<string, string>("code", code),
                        new KeyValuePair<string, string>("client_id", settings.MicrosoftGraphClientIdDelegated),
                        new KeyValuePair<string, string>("client_secret", settings.MicrosoftGraphClientSecret),
                        new KeyValuePair<string, string>("grant_type", "authorization_code"),
                        new KeyValuePair<string, string>("scope", "https://graph.microsoft.com/"),
                        new KeyValuePair<string, string>("redirect_uri", redirectUri),
                    };
                    body.Content = new FormUrlEncodedContent(content);
                    body.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    using var response = await httpClient.SendAsync(body);
                    tokenResponse = await response.Content.ReadAsStringAsync();
                    // Success leaves the body in tokenResponse. Since every attempt either breaks
                    // on success or throws on the final try, the code after the loop only ever
                    // sees a successful body.
                    if (response.IsSuccessStatusCode)
                    {
                        break;
                    }

                    // IsTransientCredentialPropagationError decides whether another attempt is
                    // made. For a final failure the full body goes to the log, while the thrown
                    // message is the shorter text from BuildTokenExchangeErrorMessage.
                    if (attempt >= retryCount || !IsTransientCredentialPropagationError(tokenResponse))
                    {
                        _logger.LogError("FetchAndUploadAuthCode - Microsoft token exchange failed: Status={StatusCode}, Body={Body}",
                            (int)response.StatusCode, tokenResponse);
                        throw new AzureAdException(BuildTokenExchangeErrorMessage(tokenResponse));
                    }

                    // Exponential backoff of 2^attempt seconds: attempt 1 waits 2 s, attempt 2
                    // waits 4 s, attempt 3 waits 8 s. At most 14 s pass before the fourth and last
                    // attempt.
                    var delay = TimeSpan.FromSeconds(Math.Pow(2, attempt));
                    _logger.LogWarning("FetchAndUploadAuthCode - Transient Microsoft token exchange error. Retrying attempt {Attempt}/{Total} after {Delay}s. Status={StatusCode}, Body={Body}",
                        attempt, retryCount, delay.TotalSeconds, (int)response.StatusCode, tokenResponse);
                    await Task.Delay(delay);
                }
                // The storage key is built from the Graph scope for the environment, the delegated
                // client id and secret, DomainName as tenant, and the environment.
                var dbOAuthHelper = new ObtainGraphAccessTokenParametersDelegated
                {
                    Scope = MicrosoftAuthenticationManager.MicrosoftGraphScope(settings.AzureEnvironment),
                    ClientId = settings.MicrosoftGraphClientIdDelegated,
                    ClientSecret = settings.MicrosoftGraphClientSecret,
                    Tenant = settings.DomainName,
                    Environment = settings.AzureEnvironment
                };
                var key = dbOAuthHelper.BuildKey();
                var upsertResponse = new AuthDataEntry
                {
                    ConnectionId = connectionId,
                    Data = tokenResponse,
                    Identifier = key
                };
                // The entry is upserted first, then the previous entry is deleted only when the
                // settings recorded a different key. An entry for the connection exists throughout
                // the switch, and an unchanged key is never deleted right after being written.
                _authDataRepository.InsertOrUpdate(upsertResponse);
                if (!string.IsNullOrEmpty(settings.MicrosoftGraphDelegatedIdentificator) && string.CompareOrdinal(key, settings.MicrosoftGraphDelegatedIdentificator) != 0)
                {
                    _authDataRepository.Delete(connectionId, settings.MicrosoftGraphDelegatedIdentificator);
                }
                // The new key is written back into the encrypted settings so later readers find
                // the entry just stored.
                settings.MicrosoftGraphDelegatedIdentificator = key;

                var entrySettingsJson = JsonConvert.SerializeObject(settings);
                var entrySettingsEncrypted = _connectionEncryption.Encrypt(
                    entrySettingsJson
                );
                entry.Settings = entrySettingsEncrypted;
                _platformConnectionRepository.Update(entry);
            }
            catch (HttpRequestException ex)
            {
                // Network-level failures are logged with the exception and rethrown as
                // AzureAdException carrying only the base message.
                _logger.LogError(ex, "FetchAndUploadAuthCode - Request to the Microsoft token endpoint failed.");
                throw new AzureAdException(ExchangeTokenExchangeFailureBaseMessage);
            }
        }

        /// <summary>
        /// Turns a failed token endpoint body into a user-facing message. An empty body, a non-JSON
        /// body or JSON null gives the base message. An unregistered client certificate gives the
        /// base message plus a certificate hint; it is detected by code 7000215 in ErrorCodes or by
        /// "AADSTS7000215" in the description, ignoring case. Otherwise the summarized description
        /// is returned, or the base message when nothing remains.
        /// </summary>
        public static string BuildTokenExchangeErrorMessage(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return ExchangeTokenExchangeFailureBaseMessage;
            }

            GraphTokenError errorModel;
            try
            {
                errorModel = JsonConvert.DeserializeObject<GraphTokenError>(body);
            }
            catch (JsonException)
            {
                return ExchangeTokenExchangeFailureBaseMessage;
            }

            if (errorModel == null)
            {
                return ExchangeTokenExchangeFailureBaseMessage;
            }

            const int clientCertificateNotRegisteredErrorCode = 7000215;
            // ErrorCodes may be null; comparing with true turns a null result into false so the
            // description check runs next.
            var isUnregisteredCert = errorModel.ErrorCodes?.Contains(clientCertificateNotRegisteredErrorCode) == true
                                     || (!string.IsNullOrEmpty(errorModel.ErrorDescription)
                                         && errorModel.ErrorDescription.Contains("AADSTS" + clientCertificateNotRegisteredErrorCode,
                                             StringComparison.OrdinalIgnoreCase));
            if (isUnregisteredCert)
            {
                return $"{ExchangeTokenExchangeFailureBaseMessage} Please make sure that the certificate has been properly uploaded to Azure AD and that the application has the necessary permissions.";
            }

            var summarized = SummarizeMicrosoftErrorDescription(errorModel.ErrorDescription);
            if (string.IsNullOrWhiteSpace(summarized))
            {
                return ExchangeTokenExchangeFailureBaseMessage;
            }

            return summarized;
        }

        /// <summary>
        /// Keeps only the readable part of an error description. It cuts at the earliest of
        /// "Correlation ID:", "Trace ID:" or "Timestamp:" in any case, trims, then removes
        /// GUID-shaped ids. For example, "Invalid grant. Trace ID: x Correlation ID: y" is cut at
        /// "Trace ID:" and returns "Invalid grant.". Null or whitespace input is returned
        /// unchanged.
        /// </summary>
        private static string SummarizeMicrosoftErrorDescription(string errorDescription)
        {
            if (string.IsNullOrWhiteSpace(errorDescription))
            {
                return errorDescription;
            }

            // Starting at the full length keeps the whole description when none of the delimiters
            // occurs.
            var cut = errorDescription.Length;
            string[] delimiters = ["Correlation ID:", "Trace ID:", "Timestamp:"];
            foreach (var delim in delimiters)
            {
                var idx = errorDescription.IndexOf(delim, StringComparison.OrdinalIgnoreCase);
                // Each delimiter is searched separately and the smallest index wins, so the order
                // of the array does not matter.
                if (idx >= 0 && idx < cut)
                {
                    cut = idx;
                }
            }

            var core = errorDescription[..cut].Trim();
            return TraceIdentifierRegex.Replace(core, "");
        }


        /// <summary>
        /// Replaces the delegated client id and secret in the encrypted settings. Every other
        /// setting stays as it was, including MicrosoftGraphDelegatedIdentificator and the token
        /// entry it names.
        /// </summary>
        public void UpdateDelegatedCredentials(int connectionId, string clientId, string clientSecret)
        {
            ThrowIf.Argument.IsNegativeOrZero(connectionId, nameof(connectionId));
            ThrowIf.Argument.IsEmpty(clientId, nameof(clientId));
            ThrowIf.Argument.IsEmpty(clientSecret, nameof(clientSecret));

            var entry = _platformConnectionRepository.GetById(connectionId);
            if (entry == null)
            {
                throw new InvalidOperationException($"Platform connection with id {connectionId} could not be found.");
            }

            var entryDecrypted = _connectionEncryption.Decrypt(entry.Settings);
            var settings = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(entryDecrypted)
                        ?? throw new InvalidCastException("Unable to cast BaseOfficeConnectionModel");
            settings.MicrosoftGraphClientIdDelegated = clientId;
            settings.MicrosoftGraphClientSecret = clientSecret;
            entry.Settings = _connectionEncryption.Encrypt(JsonConvert.SerializeObject(settings));
            _platformConnectionRepository.Update(entry);
        }

        /// <summary>
        /// Stores the client id and secret returned by the delegated app creation script. It uses
        /// the same decrypt, modify, encrypt and Update cycle as UpdateDelegatedCredentials.
        /// </summary>
        public void OnAzureAdDelegatedApplicationCreated(int connectionId, AzureAppResultDelegated powershellResult)
        {
            ThrowIf.Argument.IsNegativeOrZero(connectionId, nameof(connectionId));
            ThrowIf.Argument.IsNull(powershellResult, nameof(powershellResult));

            var entry = _platformConnectionRepository.GetById(connectionId);
            if (entry == null)
            {
                throw new InvalidOperationException($"Platform connection with id {connectionId} could not be found.");
            }

            var entryDecrypted = _connectionEncryption.Decrypt(entry.Settings);
            var settings = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(entryDecrypted)
                        ?? throw new InvalidCastException("Unable to cast BaseOfficeConnectionModel");


            settings.MicrosoftGraphClientIdDelegated = powershellResult.ClientId;
            settings.MicrosoftGraphClientSecret = powershellResult.ClientSecret;
            entry.Settings = _connectionEncryption.Encrypt(JsonConvert.SerializeObject(settings));

            _platformConnectionRepository.Update(entry);
        }

        /// <summary>
        /// Stores the result of certificate app creation. The private key file beside the
        /// certificate is deleted, the certificate is copied into the connection's file storage,
        /// and the settings get the client id, the stored path and the certificate password. The
        /// file steps run first and an empty stored path throws, so the settings change only after
        /// the certificate is stored.
        /// </summary>
        public void OnAzureAdApplicationCreated(int connectionId, bool isImport, AzureAppResult powershellResult)
        {
            ThrowIf.Argument.IsNegativeOrZero(connectionId, nameof(connectionId));
            ThrowIf.Argument.IsNull(powershellResult, nameof(powershellResult));

            // remove encrypted private key
            var pfxPrivateKeyFilePath = Path.ChangeExtension(powershellResult.CertificatePath, ".key");
            // The key file has the certificate's name with a .key extension; for example, a
            // certificate at ...\app.pfx gives ...\app.key.
            _storageLocationManager.DeleteFile(pfxPrivateKeyFilePath);

            // isImport true stores under MicrosoftSourcePfx, false under MicrosoftTargetPfx.
            var destinationFolder = isImport ? PlatformConnectionFileContextType.MicrosoftSourcePfx : PlatformConnectionFileContextType.MicrosoftTargetPfx;

            // copy to platformConnectionStorage
            var certificatePathRelativeToTempRoot = GetCertificatePathRelativeToTempRoot(powershellResult.CertificatePath);
            // The settings record the storage path returned here, not the temporary certificate
            // path.
            var platformConnectionStoragePathUpdated = _platformConnectionFilesManager.UpdatePlatformConnectionFile(certificatePathRelativeToTempRoot, connectionId, destinationFolder, true);
            if (string.IsNullOrEmpty(platformConnectionStoragePathUpdated))
            {
                throw new AzureAdException($"Unable to upload file: {certificatePathRelativeToTempRoot} to platformConnectionStorage. platformConnectionStoragePathUpdated is empty.");
            }

            // update database
            var platformConnection = _platformConnectionRepository.GetById(connectionId);
            if (platformConnection == null)
            {
                throw new InvalidOperationException($"Platform connection with id {connectionId} could not be found.");
            }
            // platformConnectionCopy refers to the same object as platformConnection; no copy is
            // made.
            var platformConnectionCopy = platformConnection;
            // Decrypt settings
            var settingsDecrypted = _connectionEncryption.Decrypt(platformConnectionCopy.Settings);
            var settings = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(settingsDecrypted)
                          ?? throw new InvalidCastException("Unable to cast BaseOfficeConnectionModel");

            settings.MicrosoftGraphClientId = powershellResult.ClientId;
            settings.MicrosoftGraphPfxCertificatePath = platformConnectionStoragePathUpdated;
            settings.MicrosoftGraphPfxCertificatePassword = powershellResult.CertificatePassword;

            var encryptedSettings = _connectionEncryption.Encrypt(JsonConvert.SerializeObject(settings));
            platformConnectionCopy.Settings = encryptedSettings;
            _platformConnectionRepository.Update(platformConnectionCopy);
        }

        /// <summary>
        /// A rooted path is made relative to the temp folder from GetTempFolder(false). A blank or
        /// already relative path is returned as it is, so a relative path passes through unchanged.
        /// </summary>
        internal string GetCertificatePathRelativeToTempRoot(string certificatePath)
        {
            if (string.IsNullOrWhiteSpace(certificatePath) || !Path.IsPathRooted(certificatePath))
            {
                return certificatePath;
            }

            return FrameworkExtensions.GetRelativePath(_storageLocationManager.GetTempFolder(false), certificatePath);
        }


        /// <summary>
        /// Boolean form of ValidateTokenThrow. Null arguments still throw, but every exception
        /// raised by the check itself becomes false.
        /// </summary>
        private bool ValidateToken(string graphToken, string domain, AzureEnvironment azureEnvironment)
        {
            ThrowIf.Argument.IsNull(graphToken, nameof(graphToken));
            ThrowIf.Argument.IsNull(domain, nameof(domain));

            try
            {
                ValidateTokenThrow(graphToken, domain, azureEnvironment);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the CreateAzureImportApp.ps1 function with the Graph token, a temp folder, the
        /// app name, a newly generated certificate password and the connection id. The password is
        /// generated per call and passed only to the script.
        /// </summary>
        private string ExecuteCreateAppCommand(int platformConnectionId, string graphToken, string domain, AzureEnvironment powerShellEnvironment, bool of365)
        {
            // For example, domain contoso.com gives the app name
            // contoso.com-poweredby-with-certificate.
            var appName = domain + "-poweredby-with-certificate";
            var tempFolder = _storageLocationManager.GetTempFolder(true);
            var certificatePassword = new SecurePasswordGenerator().Generate(30);

            var context = PowerShellFunctions.Contexts.CreateAzureAdApplication(
                "CreateAzureImportApp.ps1",
                graphToken,
                tempFolder,
                appName,
                certificatePassword,
                $"-ConnectionId {platformConnectionId}",
                (int)powerShellEnvironment
            );

            // The function is tagged with the current user, customer and connection. Its Id is a
            // new GUID and is the only value returned to the caller. Here the token-provider
            // parameter carries the Office 365 flag, while the delegated path below always passes
            // true.
            var result = new StartPowerShellFunction
            {
                Id = Guid.NewGuid().ToString(),
                Context = context,
                PlatformConnectionId = platformConnectionId,
                UserId = _userInfoProvider.CurrentUser.UserId,
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
                ContextParameters = new Dictionary<string, object>
                {
                    [GrpcPowerShellService.PowershellCreateAppUseGraphAccessTokenProviderParameter] = of365,
                    [GrpcPowerShellService.PowershellCreateAppEnvironmentIdParameter] = true
                },
                Timeout = _defaultTimeout
            };
            _toolsService.StartPowerShellFunction(result);

            return result.Id;
        }

        /// <summary>
        /// Builds the script parameters from the connection merged into its configuration. The app
        /// name and the redirect URIs passed to the script come from
        /// GenerateCreateAzureApplicationDelegatedScriptParams, not straight from the arguments.
        /// </summary>
        private string ExecuteCreateDelegatedAppCommand(int platformConnectionId, AzureEnvironment azureEnvironmentId, string graphToken, string redirectUris)
        {
            var configuration = _connectionConfigurationHelper.MergeConnectionToConfiguration(platformConnectionId);
            var createDelegateParameters = _exchangePowershellUtil.GenerateCreateAzureApplicationDelegatedScriptParams(false, configuration, redirectUris, null);

            var context = PowerShellFunctions.Contexts.CreateAzureAdApplicationDelegated(
                command: "CreateAzureApplicationDelegated.ps1",
                redirectUri: createDelegateParameters.RedirectUris,
                graphToken: graphToken,
                appName: createDelegateParameters.AppName,
                environment: (int)azureEnvironmentId);

            var result = new StartPowerShellFunction
            {
                Id = Guid.NewGuid().ToString(),
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
                UserId = _userInfoProvider.CurrentUser.UserId,
                Context = context,
                PlatformConnectionId = platformConnectionId,
                ContextParameters = new Dictionary<string, object>
                {
                    [GrpcPowerShellService.PowershellCreateAppUseGraphAccessTokenProviderParameter] = true,
                    [GrpcPowerShellService.PowershellCreateDelegatedAppEnvironmentIdParameter] = true
                },
                Timeout = _defaultTimeout
            };
            _toolsService.StartPowerShellFunction(result);
            return result.Id;
        }

        /// <summary>
        /// Chooses the page where the user enters the device code. Unlike the other two URL
        /// helpers, an environment outside the listed cases falls back to the public host instead
        /// of throwing, while AzureChina throws.
        /// </summary>
        private string UrlForDeviceFlow(AzureEnvironment azureEnv)
        {
            return azureEnv switch
            {
                AzureEnvironment.AzureCloud or AzureEnvironment.AzureCloudGcc => "https://login.microsoftonline.com/",
                AzureEnvironment.AzureChina => throw new ArgumentOutOfRangeException(nameof(azureEnv)),
                AzureEnvironment.AzureGermany or AzureEnvironment.AzureUSGovernment => "https://login.microsoftonline.us/",
                _ => "https://login.microsoftonline.com/"
            };
        }

        /// <summary>
        /// Graph base URL used by ValidateTokenThrow. Public cloud and GCC share one host, Germany
        /// and US Government share the .us host, and any other value throws.
        /// </summary>
        private string UrlForMicrosoftGraphClient(AzureEnvironment azureEnv)
        {
            switch (azureEnv)
            {
                case AzureEnvironment.AzureCloud:
                case AzureEnvironment.AzureCloudGcc:
                    return "https://graph.microsoft.com/";
                case AzureEnvironment.AzureChina:
                    return "https://microsoftgraphendpointurl.com/";
                case AzureEnvironment.AzureGermany:
                case AzureEnvironment.AzureUSGovernment:
                    return "https://graph.microsoft.us/";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Login base URL, always ending in a slash. It is used for the device code endpoints and
        /// for the tenant-specific token endpoint in FetchAndUploadAuthCode.
        /// </summary>
        private string UrlForDeviceTokenAcquisition(AzureEnvironment azureEnv)
        {
            switch (azureEnv)
            {
                case AzureEnvironment.AzureCloud:
                case AzureEnvironment.AzureCloudGcc:
                    return "https://login.microsoftonline.com/";
                case AzureEnvironment.AzureChina:
                    return "https://login.chinacloudapi.cn/";
                case AzureEnvironment.AzureGermany:
                case AzureEnvironment.AzureUSGovernment:
                    return "https://login.microsoftonline.us/";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reads the stored device flow Graph token. The key uses the fixed device client id, an
        /// empty secret, the connection's Domain as tenant and the environment from the settings,
        /// matching what UploadRefreshTokenFromDeviceFlow saves. When the provider returns no token
        /// the result is null, which CreateAzureAdDelegatedApplication turns into an exception.
        /// </summary>
        private string GetGraphToken(int connectionId, out string domain)
        {
            var entry = _platformConnectionRepository.GetById(connectionId);
            if (entry == null)
            {
                throw new InvalidOperationException($"Platform connection with id {connectionId} could not be found.");
            }
            // The out domain is the entry's Domain column, not DomainName from the decrypted
            // settings.
            domain = entry.Domain;

            var instanceId = InstanceHelper.GetInstanceId();
            var entryDecrypted = StringUtil.DeStr(entry.Settings, instanceId);
            var settings = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(entryDecrypted) ?? throw new InvalidCastException("Unable to cast BaseOfficeConnectionModel");
            var dbOAuthHelper = new ObtainGraphAccessTokenParametersDelegated
            {
                Scope = MicrosoftAuthenticationManager.MicrosoftGraphScope(settings.AzureEnvironment),
                ClientId = ObtainGraphAccessTokenParametersApplicationAndUserDelegates.DevicePowershellEnterpriseClientId,
                ClientSecret = string.Empty,
                Tenant = domain,
                Environment = settings.AzureEnvironment
            };

            var graphToken = _microsoftGraphTokenProvider.GetToken(_connectionFactory.ConnectionString, connectionId, dbOAuthHelper.BuildKey(), instanceId);
            return graphToken?.AccessToken;
        }

        /// <summary>
        /// Saves the device flow token response for the connection under the device flow key. The
        /// raw JSON is deserialized into MicrosoftGraphToken here, so the response must fit that
        /// shape.
        /// </summary>
        private void UploadRefreshTokenFromDeviceFlow(string token, int connectionId)
        {
            var entry = _platformConnectionRepository.GetById(connectionId);
            if (entry == null)
            {
                throw new InvalidOperationException($"Platform connection with id {connectionId} could not be found.");
            }
            var domain = entry.Domain;

            var instanceId = InstanceHelper.GetInstanceId();
            var entryDecrypted = StringUtil.DeStr(entry.Settings, instanceId);
            var settings = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(entryDecrypted)
                        ?? throw new InvalidCastException("Unable to cast BaseOfficeConnectionModel");

            var dbOAuthHelper = new ObtainGraphAccessTokenParametersDelegated
            {
                Scope = MicrosoftAuthenticationManager.MicrosoftGraphScope(settings.AzureEnvironment),
                ClientId = ObtainGraphAccessTokenParametersApplicationAndUserDelegates.DevicePowershellEnterpriseClientId,
                ClientSecret = string.Empty,
                Tenant = domain,
                Environment = settings.AzureEnvironment
            };

            _microsoftGraphTokenProvider.SaveTokenForConnection(connectionId, _connectionFactory.ConnectionString, instanceId, dbOAuthHelper.BuildKey(), JsonConvert.DeserializeObject<MicrosoftGraphToken>(token));
        }

        /// <summary>
        /// Asks Graph for the organization of the token's tenant. It succeeds only when exactly one
        /// organization comes back and the domain is among its verified domains, compared after
        /// ToLowerInvariant; for example, CONTOSO.com matches a verified contoso.com. A non-200
        /// reply throws with the raw response body as message.
        /// </summary>
        private void ValidateTokenThrow(string token, string domain, AzureEnvironment azureEnv)
        {
            // Despite its name, this variable holds the domain to look for, not a URL.
            string urlForMicrosoftGraphClient = domain;
            using (var httpClient = new HttpClient())
            {
                var uri = new Uri(UrlForMicrosoftGraphClient(azureEnv) + "v1.0/organization/");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = httpClient.GetAsync(uri).Result;
                var responseString = response.Content.ReadAsStringAsync().Result;

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new AzureAdException(responseString);
                }

                var tenantResponse = JsonConvert.DeserializeObject<TenantResponse>(responseString);
                var tenants = tenantResponse?.Value;
                // No organizations, several organizations, or a body that deserializes to null all
                // end in the single-tenant exception below.
                if (tenants != null && tenants.Count == 1)
                {
                    var verifiedDomains = tenantResponse.Value[0].VerifiedDomains;
                    if (verifiedDomains?.Any(x => x.Name.ToLowerInvariant() == urlForMicrosoftGraphClient.ToLowerInvariant()) == true)
                    {
                        return;
                    }

                    throw new AzureAdException($"The domain: {urlForMicrosoftGraphClient} is not verified in the target tenant. Please verify the domain and try again.");
                }

                throw new AzureAdException("Unable to get single tenant information.");
            }
        }
    }
}
