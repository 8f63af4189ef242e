// Stand-in for the Exchange Web Services managed API's autodiscover client (Office 365's
// autodiscover service can't be had here). The mailboxes it knows are kept in
// autodiscover/users.json under the stand-in data folder:
//   { "user@domain": { "Password": "...", "Settings": { "ExternalMailboxServer": "...", ... } } }
// A known user whose password does not match is refused as the service refuses it (401).
using System;
using System.Collections.Generic;
using System.Net;
using StandIns;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    using Microsoft.Exchange.WebServices.Data;

    public enum UserSettingName
    {
        UserDisplayName,
        InternalRpcClientServer,
        InternalUMUrl,
        ExternalMailboxServer,
        ExternalMailboxServerRequiresSSL,
        ExternalMailboxServerAuthenticationMethods
    }

    public enum AutodiscoverErrorCode
    {
        NoError,
        InvalidUser,
        InvalidRequest,
        InternalServerError
    }

    public class AutodiscoverService
    {
        public AutodiscoverService(string domain, ExchangeVersion requestedServerVersion)
        {
            Domain = domain;
            RequestedServerVersion = requestedServerVersion;
        }

        public string Domain { get; }
        public ExchangeVersion RequestedServerVersion { get; }
        public ICredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public bool EnableScpLookup { get; set; }
        public bool PreAuthenticate { get; set; }
        public bool KeepAlive { get; set; }
        public bool TraceEnabled { get; set; }
        public IWebProxy WebProxy { get; set; }

        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            var users = StandInStore.Load<Dictionary<string, MailboxData>>("autodiscover/users.json");
            var found = new Dictionary<string, MailboxData>(users, StringComparer.OrdinalIgnoreCase);
            if (!found.TryGetValue(userSmtpAddress, out var mailbox))
                return new GetUserSettingsResponse(AutodiscoverErrorCode.InvalidUser, new Dictionary<UserSettingName, object>());

            var credential = Credentials?.GetCredential(Url ?? new Uri("https://" + Domain), "Basic");
            if (credential == null || credential.Password != mailbox.Password)
                throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);

            var settings = new Dictionary<UserSettingName, object>();
            foreach (var name in userSettingNames)
                if (mailbox.Settings.TryGetValue(name.ToString(), out var value))
                    settings[name] = value;
            return new GetUserSettingsResponse(AutodiscoverErrorCode.NoError, settings);
        }

        private class MailboxData
        {
            public string Password { get; set; }
            public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        }
    }

    public class GetUserSettingsResponse
    {
        private readonly Dictionary<UserSettingName, object> _settings;

        internal GetUserSettingsResponse(AutodiscoverErrorCode errorCode, Dictionary<UserSettingName, object> settings)
        {
            ErrorCode = errorCode;
            _settings = settings;
        }

        public AutodiscoverErrorCode ErrorCode { get; }

        public bool TryGetSettingValue<T>(UserSettingName setting, out T value)
        {
            if (_settings.TryGetValue(setting, out var found) && found is T typed)
            {
                value = typed;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
