/*
 * Builds an Exchange mail profile for Outlook versions other than 2016, using settings fetched
 * from the Exchange Autodiscover service. It stores the password as a Windows credential and asks
 * Autodiscover for the server, proxy, SSL and display-name settings. Error codes and the
 * old-client case are mapped to StatusOfMigration values before any profile is touched. It then
 * creates a default profile with an Exchange service and writes server and RPC-over-HTTP proxy
 * settings into the profile's global section, raising Progress four times. Exceptions are logged
 * and reported through ServiceController.
 */
using System;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;
using ProfMan;
using CloudConfig.Common;
using CloudConfig.Common.Models;
using CloudConfig.Loaders;
using CloudConfig.Loggers;
using CloudConfig.Models;
using CredentialManagement;

namespace CloudConfig.Migration
{
    public class OutlookProfileMigrator : IOutlookProfileMigrator
    {
        private const string UID_EMAIL_PROVIDER = "MSEMS";
        private const int PR_PROVIDER_DISPLAY_W = 0x3D16001F;
        private const int PR_ACCOUNT = 0x3D17001F;
        private const int PR_PROFILE_UNRESOLVED_SERVER_W = 0x6608001F;
        private const int PR_PROFILE_UNRESOLVED_NAME_W = 0x6607001F;
        private const int PR_PROFILE_AUTH_PACKAGE = 0x66190003;
        private const int PR_ROH_PROXY_AUTH_SCHEME = 0x66270003;
        private const int PR_ROH_FLAGS = 0x66230003;
        private const int PR_ROH_PROXY_SERVER_W = 0x6622001F;

        private readonly CloudConfigLogger _logger = new CloudConfigLogger("OutlookProfileMigrator");
        private readonly ServiceController _serviceController = new ServiceController();
        private readonly int _outlookVersion;

        public event EventHandler Progress;

        public OutlookProfileMigrator(int outlookVersion)
        {
            _outlookVersion = outlookVersion;
        }

        public void SavePassword(string username, string password)
        {
            try
            {
                // The target takes the form MS.Outlook.version:user, for example MS.Outlook.14:u
                // for version 14. Enterprise persistence keeps the credential beyond the current
                // logon session.
                var target = string.Format("MS.Outlook.{0}:{1}", _outlookVersion, username);

                var cred = new Credential
                {
                    Password = password,
                    Target = target,
                    Username = username,
                    Type = CredentialType.Generic,
                    PersistanceType = PersistanceType.Enterprise
                };

                cred.Save();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Saving password error");
            }
        }

        public StatusOfMigration MigrateOutlook(string email, string password, string domain, string newProfileName, string oldEmail)
        {
            var res = StatusOfMigration.Error;
            try
            {
                _logger.Info("Migration has been started");
                // A failed save is only logged, so Autodiscover still runs with the same plain
                // credentials.
                SavePassword(email, password);

                var cach = new CredentialCache();

                var autoDisc = new AutodiscoverService(domain, Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2010_SP2);

                // Basic credentials are attached for the Autodiscover endpoint. SCP lookup is
                // turned off so discovery goes straight to the fixed URL instead of searching
                // Active Directory.
                cach.Add(new Uri("https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml"), "Basic", new NetworkCredential(email, password));
                autoDisc.Credentials = cach;
                autoDisc.Url = new Uri("https://autodiscover-s.outlook.com/autodiscover/autodiscover.svc");
                autoDisc.EnableScpLookup = false;
                autoDisc.PreAuthenticate = true;
                autoDisc.KeepAlive = false;
                autoDisc.TraceEnabled = false;
                
                // When the system proxy routes the Autodiscover host elsewhere, requests go
                // through that proxy, and the user's mailbox credentials are given to it.
                if (IsProxyRequired(WebRequest.DefaultWebProxy))
                {
                    autoDisc.WebProxy = WebRequest.DefaultWebProxy;
                    autoDisc.WebProxy.Credentials = new NetworkCredential(email, password);
                }

                // Only these six settings are requested. Any setting missing from the reply leaves
                // its string null after TryGetSettingValue.
                var userSettings = autoDisc.GetUserSettings(
                    email,
                    UserSettingName.ExternalMailboxServer,
                    UserSettingName.InternalUMUrl,
                    UserSettingName.ExternalMailboxServerRequiresSSL,
                    UserSettingName.ExternalMailboxServerAuthenticationMethods,
                    UserSettingName.InternalRpcClientServer,
                    UserSettingName.UserDisplayName);

                // A rejected user maps to IncorrectCredentials, and any other Autodiscover error
                // maps to Error. Both return before a profile is created.
                if (userSettings.ErrorCode == AutodiscoverErrorCode.InvalidUser)
                {
                    return StatusOfMigration.IncorrectCredentials;
                }

                if (userSettings.ErrorCode != AutodiscoverErrorCode.NoError)
                {
                    return StatusOfMigration.Error;
                }

                string umUrl, proxyServer, requiresSsl, authMethods, rpcServer, displayName;

                userSettings.TryGetSettingValue(UserSettingName.InternalRpcClientServer, out rpcServer);
                userSettings.TryGetSettingValue(UserSettingName.InternalUMUrl, out umUrl);
                userSettings.TryGetSettingValue(UserSettingName.ExternalMailboxServer, out proxyServer);
                userSettings.TryGetSettingValue(UserSettingName.ExternalMailboxServerAuthenticationMethods, out authMethods);
                userSettings.TryGetSettingValue(UserSettingName.ExternalMailboxServerRequiresSSL, out requiresSsl);
                userSettings.TryGetSettingValue(UserSettingName.UserDisplayName, out displayName);

                // Versions below 15 that are pointed at the Office 365 proxy need a client update
                // unless CheckVersion reports it is installed. In that case UpdateOutlook is
                // returned and no profile is created.
                if (_outlookVersion < 15
                    && proxyServer == "outlook.office365.com"
                    && !CheckVersion.IsOffice365SetedUp())
                {
                    return StatusOfMigration.UpdateOutlook;
                }

                var profs = ProfManLoader.new_Profiles();
                var profileName = newProfileName;
                var setSmtp = email;

                if (Progress != null)
                {
                    Progress.Invoke(this, new EventArgs());
                }

                // The profile is made default right after it is created, before any of its
                // settings are written.
                var userprof = profs.Add(profileName);
                userprof.Default = true;

                // The service is named after the Autodiscover display name, which is null if that
                // setting was not returned.
                userprof.Services.Add(UID_EMAIL_PROVIDER, displayName);

                var globcatProfSed = userprof.GlobalProfSect;
                if (Progress != null)
                {
                    Progress.Invoke(this, new EventArgs());
                }
                // All settings go into the profile's global section rather than into a specific
                // provider. The auth package is set to 0 and the account is cleared.
                globcatProfSed[PR_PROVIDER_DISPLAY_W] = setSmtp;
                globcatProfSed[PR_ACCOUNT] = string.Empty;
                globcatProfSed[PR_PROFILE_UNRESOLVED_SERVER_W] = rpcServer;
                globcatProfSed[PR_PROFILE_UNRESOLVED_NAME_W] = setSmtp;
                globcatProfSed[PR_PROFILE_AUTH_PACKAGE] = 0;

                if (Progress != null)
                {
                    Progress.Invoke(this, new EventArgs());
                }

                // rohFlags starts at 41 and gains bit 2 when Autodiscover reports SSL as exactly
                // "On", giving 41 | 2 = 43. Any other value, including null, keeps 41.
                var rohFlags = 41;
                if (requiresSsl == "On")
                {
                    rohFlags = rohFlags | 2;
                }

                globcatProfSed[PR_ROH_PROXY_AUTH_SCHEME] = 1;
                globcatProfSed[PR_ROH_FLAGS] = rohFlags;
                globcatProfSed[PR_ROH_PROXY_SERVER_W] = proxyServer;

                if (Progress != null)
                {
                    Progress.Invoke(this, new EventArgs());
                }

                // InvalidUser has already returned above, so reaching this point marks the
                // migration as completed.
                if (userSettings.ErrorCode != AutodiscoverErrorCode.InvalidUser)
                {
                    res = StatusOfMigration.MigrationCompleted;
                }

                _logger.Info("Migration completed");
            }
            catch (Exception ex)
            {
                _logger.Error(ex,"Migration outlook profile error.");
                _serviceController.SentActionAsync(ActionType.MigrationError, oldEmail, string.Format("Migration outlook profile error. Message: {0}", ex.Message));
            }

            return res;
        }

        /// <summary>
        /// Returns true when the URI that GetProxy gives for the Autodiscover host differs,
        /// compared case-insensitively, from the host URI itself. GetProxy returns the destination
        /// unchanged when the host is bypassed.
        /// </summary>
        private bool IsProxyRequired(IWebProxy defaultWebProxy)
        {
            var uri = new Uri(@"https://autodiscover-s.outlook.com");

            if (!defaultWebProxy.GetProxy(uri).AbsoluteUri.Equals(uri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
