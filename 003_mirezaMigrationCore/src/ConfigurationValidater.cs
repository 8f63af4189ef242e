/*
 * Checks that a migration configuration has every value its chosen source platform, destination
 * platform and general options need, and collects one ConfigurationError per missing value instead
 * of stopping at the first. At most one source branch runs, chosen by MigrationPlatform or by the
 * IsExchangeWsExport and IsSharePointOnPremise helpers, and its errors are tagged SourcePlatform.
 * The destination checks for Google, IsExchangeWsImport and Dropbox imports are independent ifs
 * tagged DestinationPlatform, and ApplicationName and the Torletra settings are tagged
 * GeneralSettings. The runningTest flag only adds test-account requirements for some platforms.
 * The boolean result and the list agree: the result is false exactly when this call added at least
 * one error.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Core
{
    public class ConfigurationValidater
    {
        public ConfigurationValidater()
        {
        }

        /// <summary>
        /// The method is static, so no instance is needed to call it. Callers must pass a non-null
        /// configuration and a non-null list. Errors are appended after whatever the list already
        /// holds and nothing is removed, so a reused list keeps earlier results. The list is only
        /// added to and never replaced, so the ref modifier changes nothing the caller sees. Every
        /// check is a plain IsNullOrEmpty test, so a value made only of spaces counts as present.
        /// </summary>
        public static bool CheckRequiredConfigValues(Configuration configuration, bool runningTest,
            ref List<ConfigurationError> missingValues)
        {
            // Starts true and is only ever set to false, so one missing value anywhere makes the
            // result false, while the later checks still run and keep collecting errors.
            var allFine = true;

            // All GroupWise variants share this branch, including the system address book export.
            // Version 2014 differs in needing a password instead of a domain.
            if (configuration.MigrationPlatform == MigrationPlatformExport.GroupWise70 ||
                configuration.MigrationPlatform == MigrationPlatformExport.GroupWise65 ||
                configuration.MigrationPlatform == MigrationPlatformExport.GroupWise80 ||
                configuration.MigrationPlatform == MigrationPlatformExport.GroupWise2014 ||
                configuration.MigrationPlatform == MigrationPlatformExport.GroupWiseSystemAddressBook)
            {
                // The server address is required for every GroupWise variant.
                if (string.IsNullOrEmpty(configuration.GroupWiseServerAddress))
                {
                    // Each error pairs a resource string, used as the message, with the settings
                    // section the value belongs to, so a caller can point the user at the right
                    // part of the configuration.
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GroupWiseServerAddress,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                // Versions other than 2014, including GroupWiseSystemAddressBook, are checked for
                // a domain here; 2014 is checked for a password in the else branch instead.
                if (configuration.MigrationPlatform != MigrationPlatformExport.GroupWise2014)
                {
                    // A domain error is raised only when users are not read from the system
                    // address book and neither the domain nor the admin domain path is set, so
                    // either one is enough. Example: GroupWiseDomain empty,
                    // GroupwiseAdminDomainPath set and the address-book flag off make the second
                    // test true but the third false, so no error is added.
                    if (!configuration.GroupWiseUsersFromSystemAddressBook &&
                        string.IsNullOrEmpty(configuration.GroupWiseDomain) &&
                        string.IsNullOrEmpty(configuration.GroupwiseAdminDomainPath))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.GroupWiseDomain,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }
                }
                else
                {
                    // For GroupWise2014 the domain rule does not apply at all; only a missing
                    // password is reported.
                    if (string.IsNullOrEmpty(configuration.GroupwisePassword))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.GroupWisePassword,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }
                }

                // The trusted application key and name are required for every GroupWise variant,
                // whether or not this is a test run.
                if (string.IsNullOrEmpty(configuration.GroupWiseTrustedAppKey))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GroupwiseTrustedAppKey,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.GroupWiseTrustedAppName))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GroupwiseTrustedAppName,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                // The user name is optional for a normal run that does not read users from the
                // system address book. It becomes required in a test run or when that flag is on.
                // Example: an empty name with runningTest false and the flag off adds nothing; the
                // same name with runningTest true adds GroupWiseAdminName.
                if (string.IsNullOrEmpty(configuration.GroupwiseUserName) &&
                    (runningTest || configuration.GroupWiseUsersFromSystemAddressBook))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GroupWiseAdminName,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }
            }
            else if (configuration.IsExchangeWsExport())
            {
                // An Exchange export source, as decided by IsExchangeWsExport, needs admin name,
                // password, auto discovery URL, domain and test user. The test user is required
                // even when runningTest is false, unlike Scalix, Zimbra and Google export. If all
                // five are empty, five SourcePlatform errors are added.
                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminNameExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.AdminNameExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminPasswordExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.AdminPasswordExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsAutoDiscoveryUrlExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.AutoDiscoveryUrlExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsDomainNameExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.DomainNameExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsTestUserNameExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.TestUserNameExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.LotusNotes)
            {
                // Lotus Notes source settings are checked only when NotesArchiveMigration is not
                // Archive. In archive mode this branch adds no errors, so a Notes archive
                // configuration with no server, ID path or credentials still passes the source
                // checks.
                if (configuration.NotesArchiveMigration != ArchiveMigration.Archive)
                {
                    // Server address, ID path and the admin account are each required on their
                    // own, so every empty one adds its own error.
                    if (string.IsNullOrEmpty(configuration.NotesServerAddress))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.LotusServerAddress,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }

                    if (string.IsNullOrEmpty(configuration.NotesIdPath))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.LotusIdPath,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }

                    if (string.IsNullOrEmpty(configuration.NotesAdminUsername))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.LotusAdminName,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }

                    if (string.IsNullOrEmpty(configuration.NotesAdminPassword))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.LotusAdminPassword,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }

                    // Besides the Notes admin account, a Windows user name and password are
                    // required as a separate pair.
                    if (string.IsNullOrEmpty(configuration.NotesWindowsUserName))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.LotusWindows,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }

                    if (string.IsNullOrEmpty(configuration.NotesWindowsPassword))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.LotusWindowsPassword,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Imap)
            {
                // IMAP always needs a server address; which credential pair is then required
                // depends on ImapAuthentication.
                if (string.IsNullOrEmpty(configuration.ImapServerAddress))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ImapServerAddress,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                // Proxy authentication needs the admin name and password; the test account is not
                // checked in this mode.
                if (configuration.ImapAuthentication == ImapAuthentication.ProxyAuth)
                {
                    if (string.IsNullOrEmpty(configuration.ImapAdminName))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.ImapAdminName,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }
                    if (string.IsNullOrEmpty(configuration.ImapAdminPassword))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.ImapAdminPassword,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }
                }
                else if (configuration.ImapAuthentication == ImapAuthentication.UserCredentials)
                {
                    // With user credentials, the test account name and password are required
                    // instead of admin ones, whether or not runningTest is set. Any other
                    // ImapAuthentication value needs no credentials here, only the server address.
                    if (string.IsNullOrEmpty(configuration.ImapTestName))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.ImapAdminTestName,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }
                    if (string.IsNullOrEmpty(configuration.ImapTestPassword))
                    {
                        missingValues.Add(new ConfigurationError
                        {
                            Message = Resources.ImapTestPassword,
                            Section = ConfigurationErrorSection.SourcePlatform
                        });
                        allFine = false;
                    }
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Scalix)
            {
                // Scalix needs a server address, server names, password and username in every run,
                // not only test runs.
                if (string.IsNullOrEmpty(configuration.ScalixServerAddress))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ScalixServerAddress,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                // ScalixServerNames is a separate required value from ScalixServerAddress, so both
                // must be non-empty.
                if (string.IsNullOrEmpty(configuration.ScalixServerNames))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ScalixServerNames,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ScalixPassword))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ScalixPassword,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ScalixUsername))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ScalixUsername,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                // The test username is required only when runningTest is true. The
                // non-short-circuit & still evaluates IsNullOrEmpty when runningTest is false;
                // that call has no side effect, so the outcome is the same as with &&.
                if (string.IsNullOrEmpty(configuration.ScalixTestUsername) & runningTest)
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ScalixAdminTestName,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Zimbra)
            {
                if (string.IsNullOrEmpty(configuration.ZimbraServerAddress))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ZimbraServerAddress,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }


                // Zimbra's test user is checked only in test runs, with the same & pattern as
                // Scalix. The server address, admin name and admin password are always required.
                if (string.IsNullOrEmpty(configuration.ZimbraTestUserName) & runningTest)
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ZimbraTestUserName,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ZimbraAdminName))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ZimbraAdminName,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ZimbraAdminPassword))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ZimbraAdminPassword,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration ||
                     configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                // Google export and Google Vault export share one set of checks: admin name,
                // domain, service account email and certificate path always, and the test name
                // only when runningTest is true.
                if (string.IsNullOrEmpty(configuration.GoogleExportAdminName))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GoogleExportAdminName,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleExportDomain))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GoogleExportDomain,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleExportTestName) & runningTest)
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GoogleExportTestName,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                // These two service account values are the ones SanitizeGoogleExportServiceAccount
                // blanks, so a configuration passed through it fails here when the source is a
                // Google platform.
                if (string.IsNullOrEmpty(configuration.ExportGoogleServiceAccountEmail))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ExportGoogleServiceAccountEmail,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExportGoogleCertificatePath))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ExportGoogleCertificatePath,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Dropbox)
            {
                // Dropbox as a source needs the team member file access token and a test user
                // name, and the test user name is required even outside test runs.
                if (string.IsNullOrEmpty(configuration.DropboxTeamMemberFileAccessTokenExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.DropboxTeamMemberFileAccessToken,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.DropboxTeamMemberFileAccessTokenExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.DropboxTeamMemberFileAccessToken,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.DropboxTestUserNameExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.DropboxAdminName,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Box)
            {
                // Box as a source needs client ID, client secret, admin email, redirect URI,
                // authorisation code and test user name, with no runningTest condition on any of
                // them.
                if (string.IsNullOrEmpty(configuration.BoxClientIdExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.BoxClientIdExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.BoxClientSecretExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.BoxClientSecretExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.BoxAdminEmailExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.BoxAdminNameExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.BoxRedirectUriExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.BoxRedirectUriExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                // The authorisation code is only checked for being non-empty; nothing here tests
                // whether it is still usable.
                if (string.IsNullOrEmpty(configuration.BoxAuthorisationCodeExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.BoxAuthorisationCodeExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.BoxTestUserNameExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.BoxTestNameExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }
            }
            else if (configuration.IsSharePointOnPremise())
            {
                // SharePoint on-premise, as decided by IsSharePointOnPremise, needs admin name,
                // password and domain; no test user is checked for it.
                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseAdminNameExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.SharePointOnPremiseAdminNameExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseAdminPasswordExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.SharePointOnPremiseAdminPasswordExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseDomainNameExport))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.SharePointOnPremiseDomainNameExport,
                        Section = ConfigurationErrorSection.SourcePlatform
                    });
                    allFine = false;
                }
            }


            // The destination checks start here. They are separate if statements rather than an
            // else chain, so they run whichever source branch ran, and every error they add is
            // tagged DestinationPlatform.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ||
                configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
            {
                // Google Apps and Google Vault imports require admin name, domain, service account
                // email and certificate path in every run.
                if (string.IsNullOrEmpty(configuration.GMailAdminName))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GmailAdminName,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.GMailDomain))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GmailDomain,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                // Example: an empty GMailTestName with runningTest false adds nothing; with
                // runningTest true it adds GmailTestName, while the other four import values are
                // checked in both cases.
                if (string.IsNullOrEmpty(configuration.GMailTestName) & runningTest)
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.GmailTestName,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                // The import side has its own service account email and certificate path, separate
                // from the Export values checked for a Google source, so a Google-to-Google
                // migration has to fill both pairs.
                if (string.IsNullOrEmpty(configuration.ImportGoogleServiceAccountEmail))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ImportGoogleServiceAccountEmail,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ImportGoogleCertificatePath))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.ImportGoogleCertificatePath,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }
            }


            // Exchange as a destination repeats the export checks using the fields without the
            // Export suffix. Here too the test user name is required even when runningTest is
            // false.
            if (configuration.IsExchangeWsImport())
            {
                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminName))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.AdminNameImport,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminPassword))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.AdminPasswordImport,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsAutoDiscoveryUrl))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.AutoDiscoveryUrlImport,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsDomainName))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.DomainNameImport,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsTestUserName))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.TestUserNameImport,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }
            }

            // Dropbox as a destination needs admin email, a test team folder and a test user name.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Dropbox)
            {
                if (string.IsNullOrEmpty(configuration.DropboxAdminEmail))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.DropboxAdminNameImport,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                // The test team folder and test user name are required in every run, not only in
                // test runs.
                if (string.IsNullOrEmpty(configuration.DropboxTestTeamFolder))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.DropboxTestTeamFolderImport,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.DropboxTestUserName))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.DropboxTestUserNameImport,
                        Section = ConfigurationErrorSection.DestinationPlatform
                    });
                    allFine = false;
                }
            }

            // ApplicationName is required for every configuration, whatever the platforms;
            // DatabaseCreator.DatabaseExists also throws when it is empty.
            if (string.IsNullOrEmpty(configuration.ApplicationName))
            {
                missingValues.Add(new ConfigurationError
                {
                    Message = Resources.ApplicationName,
                    Section = ConfigurationErrorSection.GeneralSettings
                });
                allFine = false;
            }

            // The Torletra settings are checked only when TorletraEnabled is set; otherwise they
            // may be left empty.
            if (configuration.TorletraEnabled)
            {
                // The domain list counts as missing both when it is null and when it holds zero
                // entries.
                if (configuration.TorletraMigrationDomains == null || configuration.TorletraMigrationDomains.Count == 0)
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.TorletraMigrationDomains,
                        Section = ConfigurationErrorSection.GeneralSettings
                    });
                    allFine = false;
                }

                // The secret, token ID and default policy owner SMTP address are each checked on
                // their own. An enabled Torletra setup with nothing filled in therefore yields
                // four errors: the domain list plus these three.
                if (string.IsNullOrEmpty(configuration.TorletraSecret))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.TorletraSecret,
                        Section = ConfigurationErrorSection.GeneralSettings
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.TorletraTokenID))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.TorletraTokenID,
                        Section = ConfigurationErrorSection.GeneralSettings
                    });
                    allFine = false;
                }

                if (string.IsNullOrEmpty(configuration.TorletraDefaultPolicyOwnerSmtpAddress))
                {
                    missingValues.Add(new ConfigurationError
                    {
                        Message = Resources.TorletraDefaultPolicyOwnerSmtpAddress,
                        Section = ConfigurationErrorSection.GeneralSettings
                    });
                    allFine = false;
                }
            }


            // Returns false if any check in this call added an error; the caller reads the details
            // from missingValues.
            return allFine;
        }
    }
}
