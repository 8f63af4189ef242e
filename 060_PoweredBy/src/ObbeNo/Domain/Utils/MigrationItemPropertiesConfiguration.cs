/*
 * Fills, once, static lookup tables that hold a true or false flag for each migration item column
 * and lists of UserType values for columns and platform pairings. The static constructor assigns
 * four tables in turn. The first two are per SourcePlatform and per DestinationPlatform maps from
 * MigrationItemColumnName to a bool. The third maps a column name to a pair of UserType lists. The
 * fourth maps a "Source-Destination" string to a pair of UserType lists. The only input shared
 * between the tables is the list of displayed UserType values, which is computed just before the
 * third table and reused in it. Nothing in this code changes the tables after they are filled.
 */
using System;
using System.Linq;
using PoweredBy.Domain.Platforms;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Utils
{
    public static partial class MigrationItemPropertiesConfiguration
    {
        /// <summary>
        /// The runtime runs this once, before the first access to any static member of the class,
        /// so every table below is complete by the time any code reads it. If any step throws, for
        /// example the Metadata() call in the user type filter, the runtime wraps it in a
        /// TypeInitializationException. That exception is raised on that first access and on every
        /// later one, so the class stays unusable for the rest of the process. A mistake in these
        /// literals therefore surfaces on first use of the class, not when a particular table is
        /// read.
        /// </summary>
        static MigrationItemPropertiesConfiguration()
        {
            // Within each source platform, the inner table lists the same seventeen column names
            // in the same order, each with its own flag. A lookup for any listed platform
            // therefore finds every one of those columns. Some columns never vary here:
            // ArchivePath, LocalPathv1, LocalPathv2, NotSpecifiedLocation and ADGroupNames are
            // true for all sources, Email is true only for Pst and MailArchive, and
            // OneDriveAccount is true only for FileSystem. Others split by platform; for Password,
            // Office gives true and Zimbra gives false. Each row is its own literal, so changing
            // one platform does not change a similar-looking row.
            spMigrationItemPropertiesConfiguration = new()
            {
                { SourcePlatform.ExchangeNew, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.Office, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, true },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, true }
                    }
                },
                { SourcePlatform.GoogleApps, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, true },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, true }
                    }
                },
                { SourcePlatform.Zimbra, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.Imap, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.OracleCommunications, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.FileSystem, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, false },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, true },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.Dropbox, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, false },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.Box, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, false },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.Pst, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.MailArchive, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.Office365OnlineArchive, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.SharePoint, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, false },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.HostedExchange, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.GoogleVault, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, false },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.AzureStorage, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.GoogleCloudStorage, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.GoogleTakeout, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.AmazonStorage, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { SourcePlatform.DummyPlatform, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, false },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, true },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                }
            };

            // Uses the same seventeen column names as the source table, keyed by the eight
            // destination platforms listed here. Across them, the first eight columns, ArchivePath
            // through PublicDrive, are true everywhere. OneDriveAccount is false everywhere,
            // UserLayout is true only for GoogleApps, and SenderConnectorName is true only for
            // Office. The Exchange and Office365OnlineArchive rows hold identical flags, as do the
            // AzureStorage, GoogleCloudStorage and AmazonStorage rows. Each is still a separate
            // literal, so keeping them matched means editing each one. A DestinationPlatform value
            // that is not listed here finds no row.
            dpMigrationItemPropertiesConfiguration = new()
            {
                { DestinationPlatform.GoogleApps, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, true },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, true }
                    }
                },
                { DestinationPlatform.GoogleVault, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, false },
                        {MigrationItemColumnName.DocumentsPath, false },
                        {MigrationItemColumnName.PrivateVault, false },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, false },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { DestinationPlatform.Exchange, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { DestinationPlatform.Office, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, true },
                        {MigrationItemColumnName.SenderConnectorName, true },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { DestinationPlatform.Office365OnlineArchive, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, false },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, false },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { DestinationPlatform.AzureStorage, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, true },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { DestinationPlatform.GoogleCloudStorage, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, true },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                },
                { DestinationPlatform.AmazonStorage, new()
                    {
                        {MigrationItemColumnName.ArchivePath, true },
                        {MigrationItemColumnName.LocalPathv1, true },
                        {MigrationItemColumnName.LocalPathv2, true },
                        {MigrationItemColumnName.NotSpecifiedLocation, true },
                        {MigrationItemColumnName.ADGroupNames, true },
                        {MigrationItemColumnName.OneDriveEmail, true },
                        {MigrationItemColumnName.Email, true },
                        {MigrationItemColumnName.PublicDrive, true },
                        {MigrationItemColumnName.SharedDrive, true },
                        {MigrationItemColumnName.DocumentsPath, true },
                        {MigrationItemColumnName.PrivateVault, true },
                        {MigrationItemColumnName.OAuthUserToken, true },
                        {MigrationItemColumnName.OneDriveAccount, false },
                        {MigrationItemColumnName.IncludeVersions, true },
                        {MigrationItemColumnName.Password, true },
                        {MigrationItemColumnName.SenderConnectorName, false },
                        {MigrationItemColumnName.UserLayout, false }
                    }
                }
            };

            // Enum.GetValues yields every declared UserType value, OfType casts them to UserType,
            // and the Where keeps only those whose Metadata().Display is true. ToList runs the
            // query once, here, so the result is fixed when the class initializes. The list is
            // built before the table below because three of that table's entries, DocumentsPath,
            // Password and ArchivePath, use it for both of their lists. That same list object
            // therefore fills six slots.
            var userTypes = Enum.GetValues(typeof(UserType)).OfType<UserType>().Where(k => k.Metadata().Display).ToList();

            // Maps a column name to a pair of UserType lists, a first and a second, for ten of the
            // seventeen column names. LocalPathv1, LocalPathv2, NotSpecifiedLocation,
            // ADGroupNames, OneDriveEmail, Email and SenderConnectorName have no entry, so a
            // lookup for them finds nothing. Most pairs repeat the same types in both lists, but
            // some differ. PublicDrive has Resource only in the first list and News only in the
            // second. OAuthUserToken has Team only in the first, and UserLayout has Document only
            // in the first.
            mspMigrationItemPropertiesConfiguration = new()
            {
                { MigrationItemColumnName.PublicDrive, new ([ UserType.Email, UserType.User, UserType.Exchange, UserType.Resource, UserType.Room ], [ UserType.Email, UserType.User, UserType.Exchange, UserType.News, UserType.Room ]) },
                { MigrationItemColumnName.SharedDrive, new ([ UserType.Email, UserType.Resource ], [ UserType.Email, UserType.Resource ]) },
                { MigrationItemColumnName.DocumentsPath, new (userTypes, userTypes) },
                { MigrationItemColumnName.PrivateVault, new ([ UserType.Email ], [ UserType.Email ]) },
                { MigrationItemColumnName.IncludeVersions, new ([ UserType.Email ], [ UserType.Email ]) },
                { MigrationItemColumnName.OneDriveAccount, new ([ UserType.Email, UserType.Document ], [ UserType.Email, UserType.Document ]) },
                { MigrationItemColumnName.Password, new (userTypes, userTypes) },
                { MigrationItemColumnName.OAuthUserToken, new ([ UserType.Email, UserType.Document, UserType.Chat, UserType.Exchange, UserType.Room, UserType.Team ], [ UserType.Email, UserType.Document, UserType.Chat, UserType.Exchange, UserType.Room ]) },
                { MigrationItemColumnName.UserLayout, new ([ UserType.Email, UserType.Chat, UserType.Document ], [ UserType.Email, UserType.Chat ]) },
                { MigrationItemColumnName.ArchivePath, new (userTypes, userTypes) },
            };

            // Keys are strings built by interpolating the two enum values, which formats each as
            // its member name, for example "Office-Exchange" for SourcePlatform.Office and
            // DestinationPlatform.Exchange. A lookup must build the key the same way, with the
            // source first and a hyphen between. Each value is a pair of UserType lists; for
            // Office-Exchange the first list has six types and the second has four. Every source
            // in the source table has eight keys here, one per destination, except
            // OracleCommunications, which has none. SharePoint to GoogleVault, Exchange and
            // Office365OnlineArchive each have an entry whose two lists are empty, so a lookup for
            // them succeeds and returns no types.
            mspMigrationItemColumnPrimaryKey = new()
            {
                {
                    $"{SourcePlatform.GoogleApps}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.Chat, UserType.News, UserType.Group ],
                        [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.Chat, UserType.Group ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleApps}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleApps}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.Chat, UserType.News ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleApps}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleApps}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleApps}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email, UserType.Chat ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleApps}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email, UserType.Chat ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleApps}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email, UserType.Chat ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Office}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.Document, UserType.User, UserType.Exchange, UserType.Room ],
                        [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.Chat, UserType.Group ]
                    )
                },
                {
                    $"{SourcePlatform.Office}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email, UserType.User, UserType.Exchange, UserType.Room ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Office}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.Office}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Office}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Office}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Office}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Office}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Zimbra}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.News ]
                    )
                },
                {
                    $"{SourcePlatform.Zimbra}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Zimbra}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.Zimbra}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Zimbra}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Zimbra}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Zimbra}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Zimbra}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Imap}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.News ]
                    )
                },
                {
                    $"{SourcePlatform.Imap}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Imap}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.Imap}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User ]
                    )
                },
                {
                    $"{SourcePlatform.Imap}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User ]
                    )
                },
                {
                    $"{SourcePlatform.Imap}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Imap}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Imap}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.ExchangeNew}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User ],
                        [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.User, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.ExchangeNew}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.ExchangeNew}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.ExchangeNew}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.ExchangeNew}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.ExchangeNew}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.ExchangeNew}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.ExchangeNew}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.HostedExchange}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User ],
                        [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.User, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.HostedExchange}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.HostedExchange}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.HostedExchange}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.HostedExchange}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.HostedExchange}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.HostedExchange}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.HostedExchange}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.FileSystem}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.FileSystem}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.FileSystem}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Document, UserType.Room, UserType.Exchange ]
                    )
                },
                {
                    $"{SourcePlatform.FileSystem}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.FileSystem}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.FileSystem}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.FileSystem}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.FileSystem}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Dropbox}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.Team ],
                        [ UserType.Email, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.Dropbox}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Dropbox}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.Team ],
                        [ UserType.Email, UserType.User, UserType.Document, UserType.Room, UserType.Exchange ]
                    )
                },
                {
                    $"{SourcePlatform.Dropbox}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Dropbox}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Dropbox}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email, UserType.Team ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Dropbox}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email, UserType.Team ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Dropbox}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email, UserType.Team ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Box}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.Box}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Box}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Document, UserType.Room, UserType.Exchange ]
                    )
                },
                {
                    $"{SourcePlatform.Box}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Box}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Box}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Box}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Box}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Pst}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.OAuthToken, UserType.News ]
                    )
                },
                {
                    $"{SourcePlatform.Pst}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Pst}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.Pst}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Pst}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Pst}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Pst}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Pst}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Office365OnlineArchive}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.News ]
                    )
                },
                {
                    $"{SourcePlatform.Office365OnlineArchive}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Office365OnlineArchive}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.Office365OnlineArchive}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Office365OnlineArchive}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.Office365OnlineArchive}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Office365OnlineArchive}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.Office365OnlineArchive}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.MailArchive}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.News ]
                    )
                },
                {
                    $"{SourcePlatform.MailArchive}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.MailArchive}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.MailArchive}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User ]
                    )
                },
                {
                    $"{SourcePlatform.MailArchive}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User ]
                    )
                },
                {
                    $"{SourcePlatform.MailArchive}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.MailArchive}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.MailArchive}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.SharePoint}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.SharePoint}-{DestinationPlatform.GoogleVault}", new(
                        [],
                        []
                    )
                },
                {
                    $"{SourcePlatform.SharePoint}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.SharePoint}-{DestinationPlatform.Exchange}", new(
                        [],
                        []
                    )
                },
                {
                    $"{SourcePlatform.SharePoint}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [],
                        []
                    )
                },
                {
                    $"{SourcePlatform.SharePoint}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.SharePoint}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.SharePoint}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email, UserType.Document ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.AzureStorage}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.AzureStorage}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.AzureStorage}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.AzureStorage}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.AzureStorage}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.AzureStorage}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.AzureStorage}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.AzureStorage}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.AmazonStorage}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.AmazonStorage}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.AmazonStorage}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.AmazonStorage}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.AmazonStorage}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.AmazonStorage}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.AmazonStorage}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.AmazonStorage}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleCloudStorage}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleCloudStorage}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleCloudStorage}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleCloudStorage}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleCloudStorage}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleCloudStorage}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleCloudStorage}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleCloudStorage}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleVault}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.News ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleVault}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleVault}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleVault}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleVault}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleVault}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleVault}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleVault}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleTakeout}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.News ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleTakeout}-{DestinationPlatform.Office}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleTakeout}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleTakeout}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email ],
                        [ UserType.Email, UserType.User ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleTakeout}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleTakeout}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleTakeout}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.GoogleTakeout}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.DummyPlatform}-{DestinationPlatform.GoogleApps}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.Chat, UserType.News ],
                        [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.Chat ]
                    )
                },
                {
                    $"{SourcePlatform.DummyPlatform}-{DestinationPlatform.GoogleVault}", new(
                        [ UserType.Email ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.DummyPlatform}-{DestinationPlatform.Office}", new(
                        [ UserType.Email, UserType.OAuthToken, UserType.Chat, UserType.News ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Room ]
                    )
                },
                {
                    $"{SourcePlatform.DummyPlatform}-{DestinationPlatform.Exchange}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.DummyPlatform}-{DestinationPlatform.Office365OnlineArchive}", new(
                        [ UserType.Email, UserType.OAuthToken ],
                        [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                    )
                },
                {
                    $"{SourcePlatform.DummyPlatform}-{DestinationPlatform.AzureStorage}", new(
                        [ UserType.Email, UserType.Chat ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.DummyPlatform}-{DestinationPlatform.GoogleCloudStorage}", new(
                        [ UserType.Email, UserType.Chat ],
                        [ UserType.Email ]
                    )
                },
                {
                    $"{SourcePlatform.DummyPlatform}-{DestinationPlatform.AmazonStorage}", new(
                        [ UserType.Email, UserType.Chat ],
                        [ UserType.Email ]
                    )
                }
            };
        }
    }
}
