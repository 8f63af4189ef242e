// Stand-in for Independentsoft.Exchange.Autodiscover: answers from <StandInDataFolder>/Exchange/
// autodiscover.json ({ "user@x": { "Password": "...", "Settings": { "ExternalMailboxServer": "..." } } })
// and, for a mailbox the local store holds, with the EWS address on the autodiscover URL's host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Independentsoft.Exchange.Autodiscover
{
    public enum ErrorCode { NoError, RedirectAddress, RedirectUrl, InvalidUser, InvalidRequest, InvalidSetting, SettingIsNotAvailable, ServerBusy, InvalidDomain, NotFederated, InternalServerError }

    public enum UserSettingName
    {
        UserDisplayName, UserDN, UserDeploymentId, InternalMailboxServer, InternalRpcClientServer, InternalMailboxServerDN,
        ExternalMailboxServer, ExternalMailboxServerRequiresSSL, ExternalMailboxServerDN, ExternalEwsUrl, InternalEwsUrl,
        ExchangeSchemaVersion, ChainAutoDiscover, ActiveDirectoryServer, CasVersion, EwsSupportedSchemas
    }

    public class ExchangeProtocol
    {
        public string ExchangeWebServiceUrl { get; set; }
        public string Server { get; set; }
        public string ServerDN { get; set; }
    }

    public class Account
    {
        public ExchangeProtocol ExchangeProtocol { get; set; }
        public string RedirectAddress { get; set; }
    }

    public class OutlookProvider
    {
        public Account Account { get; set; }
    }

    public class UserSetting
    {
        public UserSetting() { }
        public UserSetting(UserSettingName name, string value) { Name = name; Value = value; }
        public UserSettingName Name { get; set; }
        public string Value { get; set; }
    }

    public class UserSettingCollection : List<UserSetting>
    {
        public UserSetting this[UserSettingName name] => this.FirstOrDefault(s => s.Name == name);
    }

    public class UserResponse
    {
        public ErrorCode ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string RedirectTarget { get; set; }
        public UserSettingCollection UserSettings { get; set; } = new UserSettingCollection();
    }

    public class GetUserSettingsResponse
    {
        public IList<UserResponse> UserResponses { get; set; } = new List<UserResponse>();
    }

    public class AutodiscoverService
    {
        private class KnownUser
        {
            public string Password { get; set; }
            public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        }

        public AutodiscoverService(string url, ICredentials credentials) { Url = url; Credentials = credentials; }
        public string Url { get; set; }
        public ICredentials Credentials { get; set; }
        public RequestServerVersion RequestServerVersion { get; set; }
        public bool AllowAutoRedirect { get; set; }
        public string AccessToken { get; set; }

        private Dictionary<string, KnownUser> Known()
            => Store.Read<Dictionary<string, KnownUser>>(Store.Full("autodiscover.json")) ?? new Dictionary<string, KnownUser>(StringComparer.OrdinalIgnoreCase);

        private string EwsUrl()
        {
            var u = new Uri(Url);
            return u.Scheme + "://" + u.Authority + "/EWS/Exchange.asmx";
        }

        /// <summary>Refuses a known user whose password does not match, as the service does (401).</summary>
        private KnownUser Check(string email)
        {
            var known = Known();
            var user = known.FirstOrDefault(k => string.Equals(k.Key, email, StringComparison.OrdinalIgnoreCase)).Value;
            var nc = Credentials as NetworkCredential;
            if (user != null && user.Password != null && nc != null && string.IsNullOrEmpty(AccessToken) && nc.Password != user.Password)
                throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
            if (user == null && Directory.Exists(Store.Full(Store.MailboxDir(email))))
                user = new KnownUser();
            return user;
        }

        public OutlookProvider AutodiscoverOutlookProvider(string emailAddress)
        {
            var user = Check(emailAddress);
            if (user == null) return new OutlookProvider();
            user.Settings.TryGetValue("ExternalEwsUrl", out var ews);
            user.Settings.TryGetValue("ExternalMailboxServer", out var server);
            user.Settings.TryGetValue("ExternalMailboxServerDN", out var dn);
            return new OutlookProvider { Account = new Account { ExchangeProtocol = new ExchangeProtocol { ExchangeWebServiceUrl = ews ?? EwsUrl(), Server = server, ServerDN = dn } } };
        }

        public GetUserSettingsResponse GetUserSettings(string emailAddress, IList<UserSettingName> settings)
        {
            var user = Check(emailAddress);
            var response = new UserResponse();
            if (user == null)
            {
                response.ErrorCode = ErrorCode.InvalidUser;
                response.ErrorMessage = "The user " + emailAddress + " was not found.";
            }
            else
            {
                foreach (var name in settings)
                {
                    if (user.Settings.TryGetValue(name.ToString(), out var value)) response.UserSettings.Add(new UserSetting(name, value));
                    else if (name == UserSettingName.ExternalEwsUrl) response.UserSettings.Add(new UserSetting(name, EwsUrl()));
                    else if (name == UserSettingName.UserDisplayName) response.UserSettings.Add(new UserSetting(name, emailAddress.Split('@')[0]));
                }
                if (user.Settings.TryGetValue("RedirectTarget", out var target))
                {
                    response.ErrorCode = ErrorCode.RedirectAddress;
                    response.RedirectTarget = target;
                }
            }
            return new GetUserSettingsResponse { UserResponses = new List<UserResponse> { response } };
        }
    }
}
