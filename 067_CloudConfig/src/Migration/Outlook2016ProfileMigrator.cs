/*
 * Builds a new Exchange mail profile for Outlook 2016 without contacting any server. It caches the
 * password as a Windows credential, adds the profile and an Exchange service, then writes the SMTP
 * address into the matching mail provider and the store provider. Progress fires three times as
 * the stages finish. Any exception is logged and reported through ServiceController, and a status
 * is returned instead of the exception being thrown.
 */
using System;
using ProfMan;
using CloudConfig.Common;
using CloudConfig.Common.Models;
using CloudConfig.Loaders;
using CloudConfig.Loggers;
using CloudConfig.Models;
using CredentialManagement;

namespace CloudConfig.Migration
{
    public class Outlook2016ProfileMigrator : IOutlookProfileMigrator
    {
        private const string UID_EMAIL_PROVIDER = "MSEMS";
        private const string EMAIL_PROVIDER_NAME = "Microsoft Exchange";
        private const int PR_EMSMDB_SECTION_UID = 0x3D150102;
        private const int PR_PROVIDER_DISPLAY_W = 0x3D16001F;
        private const int PR_ACCOUNT = 0x3D17001F;
        private const int PR_PROFILE_USER_SMTP_EMAIL_ADDRESS_W = 0x6641001F;
        private const int PR_DISPLAY_NAME_W = 0x3001001F;
        private const int PR_STORE_PROVIDERS = 0x3D000102;

        private readonly CloudConfigLogger _logger = new CloudConfigLogger("Outlook2016ProfileMigrator");
        private readonly ServiceController _serviceController = new ServiceController();
        private readonly int _outlookVersion;

        public event EventHandler Progress;

        public Outlook2016ProfileMigrator(int outlookVersion)
        {
            _outlookVersion = outlookVersion;
        }

        public void SavePassword(string username, string password)
        {
            try
            {
                // The target combines the Outlook version and the user name. For version 16 and
                // user u it is MicrosoftOffice16_Data:SSPI:u. Session persistence keeps the
                // credential only for the current logon session.
                var target = string.Format("MicrosoftOffice{0}_Data:SSPI:{1}", _outlookVersion, username);
                var cred = new Credential
                {
                    Password = password,
                    Target = target,
                    Username = username,
                    Type = CredentialType.Generic,
                    PersistanceType = PersistanceType.Session
                };

                cred.Save();
            }
            catch (Exception ex)
            {
                // Save failures are only logged, so MigrateOutlook still goes on to build the
                // profile.
                _logger.Error(ex, "Saving password error");
            }
        }        

        public StatusOfMigration MigrateOutlook(string email, string password, string domain, string newProfileName, string oldEmail)
        {
            // Stays Error unless the store provider is found and updated in the second pass.
            var res = StatusOfMigration.Error;

            try
            {
                _logger.Info("Migration has been started");
                SavePassword(email, password);
                _logger.Debug("Password saved");
                if (Progress != null)
                {
                    Progress.Invoke(this, new EventArgs());
                }
                var setSmtp = email;
                var profileName = newProfileName;
                string providerStoreUid = null;
                _logger.Debug("Email: "+email);
                var profs = ProfManLoader.new_Profiles();
                _logger.Debug("PROFILEs loaded: " + profileName);
                var prof = profs.Add(profileName);
                // The profile becomes the default only after its store provider settings are
                // written.
                _logger.Debug("PROFILE_NAME: " + profileName);
                var outlookProvs = prof.Services.Add(UID_EMAIL_PROVIDER, EMAIL_PROVIDER_NAME);
                // The service section's PR_EMSMDB_SECTION_UID value, taken as a string, tells
                // which of the service's providers is the one to configure.
                var emsmdbSectionUid = outlookProvs.ProfSect[PR_EMSMDB_SECTION_UID].ToString();
                _logger.Debug("GUID1:" + emsmdbSectionUid);
                if (Progress != null)
                {
                    Progress.Invoke(this, new EventArgs());
                }
                // Providers are indexed from 1. The first pass edits the provider whose UID equals
                // that section UID, and in the same step reads PR_STORE_PROVIDERS from the service
                // section to learn the store provider's UID.
                for (var i = 1; i <= outlookProvs.Providers.Count; i++)
                {
                    var provider = outlookProvs.Providers[i];
                    var provUid = provider.UID;
                    _logger.Debug("Provider:" + provider.DisplayName + " UID:" + provUid);
                    if (provUid == emsmdbSectionUid)
                    {
                        _logger.Debug("Found matching provider ...");
                        var provProfSec = provider.ProfSect;
                        provProfSec[PR_PROVIDER_DISPLAY_W] = setSmtp;
                        // PR_ACCOUNT is cleared. The SMTP address goes into the display,
                        // user-address and display-name properties.
                        provProfSec[PR_ACCOUNT] = string.Empty;
                        provProfSec[PR_PROFILE_USER_SMTP_EMAIL_ADDRESS_W] = setSmtp;
                        provProfSec[PR_DISPLAY_NAME_W] = setSmtp;
                        var stored = outlookProvs.ProfSect[PR_STORE_PROVIDERS];
                        // If PR_STORE_PROVIDERS is missing, providerStoreUid stays null for the
                        // second pass.
                        if (stored != null)
                        {
                            providerStoreUid = stored.ToString();
                        }
                        _logger.Debug("ProviderStoreUid:" + providerStoreUid);
                    }
                }
                if (Progress != null)
                {
                    Progress.Invoke(this, new EventArgs());
                }
                // In the second pass, the store provider gets the same address and display name.
                // Finding this provider is the only thing that sets MigrationCompleted.
                for (var i = 1; i <= outlookProvs.Providers.Count; i++)
                {
                    var provider = outlookProvs.Providers[i];
                    if (provider.UID == providerStoreUid)
                    {
                        _logger.Debug("Found matching store provider ...");
                        var provStoreProfSec = provider.ProfSect;
                        provStoreProfSec[PR_PROFILE_USER_SMTP_EMAIL_ADDRESS_W] = setSmtp;
                        provStoreProfSec[PR_DISPLAY_NAME_W] = setSmtp;
                        res = StatusOfMigration.MigrationCompleted;
                    }
                }

                if (res == StatusOfMigration.MigrationCompleted)
                {
                    prof.Default = true;
                }

                _logger.Debug("Migration completed");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Migration outlook profile error.");
                // The failure report carries oldEmail and the exception text, and res stays Error.
                _serviceController.SentActionAsync(ActionType.MigrationError, oldEmail, string.Format("Migration outlook profile error. Message: {0}", ex.Message));
            }

            return res;
        }
    }
}
