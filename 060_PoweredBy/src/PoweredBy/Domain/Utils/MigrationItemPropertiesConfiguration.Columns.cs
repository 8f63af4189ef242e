/*
 * Decides which columns of a migration item are shown for a chosen source and destination platform
 * and for a pair of export and import user types. GetVisibleColumns combines a per-source row with
 * a per-destination row, or with a hand-written override row, by a key-by-key AND.
 * GetFieldsConfiguration then narrows each visible column through MigrationItemPropertiesMap by
 * the export and import types, and applies a few fixed Channels and Password rules. The two bulk
 * methods repeat that second step for every allowed export and import type pair found in
 * PossibleMigrationDestinationItemProperties. They key each result by the numeric values of the
 * two types.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Platforms;

namespace PoweredBy.Domain.Utils;

public static partial class MigrationItemPropertiesConfiguration
{
    /// <summary>
    /// Column visibility per source platform. Every row holds the same seventeen columns, so
    /// AllColumnsVisible can take its key set from any row, and the AND at the end of
    /// GetVisibleColumns finds each key on the other side. The ExchangeNew, Office, Exchange and
    /// Office365OnlineArchive rows are identical, so a change meant for all of them has to be made
    /// four times. DocumentsDestinationPath, Channels and LinksParser are false in every row, so
    /// for a listed source they stay hidden whatever the destination says. The exception is
    /// Channels for GoogleApps, which GetVisibleColumns sets from the destination.
    /// </summary>
    private static readonly Dictionary<SourcePlatform, Dictionary<MigrationItemColumnName, bool>> SourcePlatformColumns =
        new()
        {
            // Azure visible columns
            {
                SourcePlatform.AzureStorage, new Dictionary<MigrationItemColumnName, bool>
                {
                    { MigrationItemColumnName.ExportName, true },
                    { MigrationItemColumnName.ImportName, true },
                    { MigrationItemColumnName.Name, true },
                    { MigrationItemColumnName.Description, true },
                    { MigrationItemColumnName.Password, true },
                    { MigrationItemColumnName.DocumentsPath, false },
                    { MigrationItemColumnName.ArchivePath, false },
                    { MigrationItemColumnName.Mail, false },
                    { MigrationItemColumnName.Contacts, false },
                    { MigrationItemColumnName.Calendar, false },
                    { MigrationItemColumnName.Tasks, false },
                    { MigrationItemColumnName.Drive, true },
                    { MigrationItemColumnName.Sites, false },
                    { MigrationItemColumnName.Notes, false },
                    { MigrationItemColumnName.Channels, false },
                    { MigrationItemColumnName.DocumentsDestinationPath, false },
                    { MigrationItemColumnName.LinksParser, false },
                }
            },
            // Exchange visible columns
            {
                SourcePlatform.ExchangeNew, new Dictionary<MigrationItemColumnName, bool>
                {
                    { MigrationItemColumnName.ExportName, true },
                    { MigrationItemColumnName.ImportName, true },
                    { MigrationItemColumnName.Name, true },
                    { MigrationItemColumnName.Description, true },
                    { MigrationItemColumnName.Password, false },
                    { MigrationItemColumnName.DocumentsPath, false },
                    { MigrationItemColumnName.ArchivePath, false },
                    { MigrationItemColumnName.Mail, true },
                    { MigrationItemColumnName.Contacts, true },
                    { MigrationItemColumnName.Calendar, true },
                    { MigrationItemColumnName.Tasks, true },
                    { MigrationItemColumnName.Drive, false },
                    { MigrationItemColumnName.Sites, false },
                    { MigrationItemColumnName.Notes, false },
                    { MigrationItemColumnName.Channels, false },
                    { MigrationItemColumnName.DocumentsDestinationPath, false },
                    { MigrationItemColumnName.LinksParser, false },
                }
            },
            // Exchange visible columns
            {
                SourcePlatform.Office, new Dictionary<MigrationItemColumnName, bool>
                {
                    { MigrationItemColumnName.ExportName, true },
                    { MigrationItemColumnName.ImportName, true },
                    { MigrationItemColumnName.Name, true },
                    { MigrationItemColumnName.Description, true },
                    { MigrationItemColumnName.Password, false },
                    { MigrationItemColumnName.DocumentsPath, false },
                    { MigrationItemColumnName.ArchivePath, false },
                    { MigrationItemColumnName.Mail, true },
                    { MigrationItemColumnName.Contacts, true },
                    { MigrationItemColumnName.Calendar, true },
                    { MigrationItemColumnName.Tasks, true },
                    { MigrationItemColumnName.Drive, false },
                    { MigrationItemColumnName.Sites, false },
                    { MigrationItemColumnName.Notes, false },
                    { MigrationItemColumnName.Channels, false },
                    { MigrationItemColumnName.DocumentsDestinationPath, false },
                    { MigrationItemColumnName.LinksParser, false },
                }
            },
            // Exchange visible columns
            {
                SourcePlatform.Exchange, new Dictionary<MigrationItemColumnName, bool>
                {
                    { MigrationItemColumnName.ExportName, true },
                    { MigrationItemColumnName.ImportName, true },
                    { MigrationItemColumnName.Name, true },
                    { MigrationItemColumnName.Description, true },
                    { MigrationItemColumnName.Password, false },
                    { MigrationItemColumnName.DocumentsPath, false },
                    { MigrationItemColumnName.ArchivePath, false },
                    { MigrationItemColumnName.Mail, true },
                    { MigrationItemColumnName.Contacts, true },
                    { MigrationItemColumnName.Calendar, true },
                    { MigrationItemColumnName.Tasks, true },
                    { MigrationItemColumnName.Drive, false },
                    { MigrationItemColumnName.Sites, false },
                    { MigrationItemColumnName.Notes, false },
                    { MigrationItemColumnName.Channels, false },
                    { MigrationItemColumnName.DocumentsDestinationPath, false },
                    { MigrationItemColumnName.LinksParser, false },
                }
            },
            // Exchange visible columns
            {
                SourcePlatform.Office365OnlineArchive, new Dictionary<MigrationItemColumnName, bool>
                {
                    { MigrationItemColumnName.ExportName, true },
                    { MigrationItemColumnName.ImportName, true },
                    { MigrationItemColumnName.Name, true },
                    { MigrationItemColumnName.Description, true },
                    { MigrationItemColumnName.Password, false },
                    { MigrationItemColumnName.DocumentsPath, false },
                    { MigrationItemColumnName.ArchivePath, false },
                    { MigrationItemColumnName.Mail, true },
                    { MigrationItemColumnName.Contacts, true },
                    { MigrationItemColumnName.Calendar, true },
                    { MigrationItemColumnName.Tasks, true },
                    { MigrationItemColumnName.Drive, false },
                    { MigrationItemColumnName.Sites, false },
                    { MigrationItemColumnName.Notes, false },
                    { MigrationItemColumnName.Channels, false },
                    { MigrationItemColumnName.DocumentsDestinationPath, false },
                    { MigrationItemColumnName.LinksParser, false },
                }
            },
            // Google visible columns
            {
                SourcePlatform.GoogleApps, new Dictionary<MigrationItemColumnName, bool>
                {
                    { MigrationItemColumnName.ExportName, true },
                    { MigrationItemColumnName.ImportName, true },
                    { MigrationItemColumnName.Name, true },
                    { MigrationItemColumnName.Description, true },
                    { MigrationItemColumnName.Password, false },
                    { MigrationItemColumnName.DocumentsPath, false },
                    { MigrationItemColumnName.ArchivePath, false },
                    { MigrationItemColumnName.Mail, true },
                    { MigrationItemColumnName.Contacts, true },
                    { MigrationItemColumnName.Calendar, true },
                    { MigrationItemColumnName.Tasks, false },
                    { MigrationItemColumnName.Drive, true },
                    { MigrationItemColumnName.Sites, true },
                    { MigrationItemColumnName.Notes, true },
                    { MigrationItemColumnName.Channels, false },
                    { MigrationItemColumnName.DocumentsDestinationPath, false },
                    { MigrationItemColumnName.LinksParser, false }
                }
            },
            // File System visible columns
            {
                SourcePlatform.FileSystem, new Dictionary<MigrationItemColumnName, bool>
                {
                    { MigrationItemColumnName.ExportName, false },
                    { MigrationItemColumnName.ImportName, true },
                    { MigrationItemColumnName.Name, true },
                    { MigrationItemColumnName.Description, true },
                    { MigrationItemColumnName.Password, false },
                    { MigrationItemColumnName.DocumentsPath, true },
                    { MigrationItemColumnName.ArchivePath, false },
                    { MigrationItemColumnName.Mail, false },
                    { MigrationItemColumnName.Contacts, false },
                    { MigrationItemColumnName.Calendar, false },
                    { MigrationItemColumnName.Tasks, false },
                    { MigrationItemColumnName.Drive, false },
                    { MigrationItemColumnName.Sites, false },
                    { MigrationItemColumnName.Notes, false },
                    { MigrationItemColumnName.Channels, false },
                    { MigrationItemColumnName.DocumentsDestinationPath, false },
                    { MigrationItemColumnName.LinksParser, false },
                }
            },
        };

    /// <summary>
    /// Column visibility per destination platform, ANDed with the source row. Each of the three
    /// rows holds the same seventeen columns as the source rows. LinksParser is true only for
    /// GoogleVault, but every source row has it false, so it can reach the result only for a source
    /// without a row. The DocumentsDestinationPath value here is replaced by the destination folder
    /// option in the default branch of GetVisibleColumns.
    /// </summary>
    private static readonly Dictionary<DestinationPlatform, Dictionary<MigrationItemColumnName, bool>>
        DestinationPlatformColumns =
            new()
            {
                // Azure visible columns
                {
                    DestinationPlatform.AzureStorage, new Dictionary<MigrationItemColumnName, bool>
                    {
                        { MigrationItemColumnName.ExportName, true },
                        { MigrationItemColumnName.ImportName, true },
                        { MigrationItemColumnName.Name, true },
                        { MigrationItemColumnName.Description, true },
                        { MigrationItemColumnName.Password, true },
                        { MigrationItemColumnName.DocumentsPath, false },
                        { MigrationItemColumnName.ArchivePath, false },
                        { MigrationItemColumnName.Mail, false },
                        { MigrationItemColumnName.Contacts, false },
                        { MigrationItemColumnName.Calendar, false },
                        { MigrationItemColumnName.Tasks, false },
                        { MigrationItemColumnName.Drive, true },
                        { MigrationItemColumnName.Sites, false },
                        { MigrationItemColumnName.Notes, false },
                        { MigrationItemColumnName.Channels, false },
                        { MigrationItemColumnName.DocumentsDestinationPath, false },
                        { MigrationItemColumnName.LinksParser, false },
                    }
                },
                // Google visible columns
                {
                    DestinationPlatform.GoogleVault, new Dictionary<MigrationItemColumnName, bool>
                    {
                        { MigrationItemColumnName.ExportName, true },
                        { MigrationItemColumnName.ImportName, true },
                        { MigrationItemColumnName.Name, true },
                        { MigrationItemColumnName.Description, true },
                        { MigrationItemColumnName.Password, false },
                        { MigrationItemColumnName.DocumentsPath, false },
                        { MigrationItemColumnName.ArchivePath, false },
                        { MigrationItemColumnName.Mail, true },
                        { MigrationItemColumnName.Contacts, true },
                        { MigrationItemColumnName.Calendar, true },
                        { MigrationItemColumnName.Tasks, false },
                        { MigrationItemColumnName.Drive, true },
                        { MigrationItemColumnName.Sites, true },
                        { MigrationItemColumnName.Notes, true },
                        { MigrationItemColumnName.Channels, false },
                        { MigrationItemColumnName.DocumentsDestinationPath, false },
                        { MigrationItemColumnName.LinksParser, true },
                    }
                },
                // Microsoft visible columns
                {
                    DestinationPlatform.Office, new Dictionary<MigrationItemColumnName, bool>
                    {
                        { MigrationItemColumnName.ExportName, true },
                        { MigrationItemColumnName.ImportName, true },
                        { MigrationItemColumnName.Name, true },
                        { MigrationItemColumnName.Description, true },
                        { MigrationItemColumnName.Password, false },
                        { MigrationItemColumnName.DocumentsPath, false },
                        { MigrationItemColumnName.ArchivePath, false },
                        { MigrationItemColumnName.Mail, true },
                        { MigrationItemColumnName.Contacts, true },
                        { MigrationItemColumnName.Calendar, true },
                        { MigrationItemColumnName.Tasks, false },
                        { MigrationItemColumnName.Drive, false },
                        { MigrationItemColumnName.Sites, false },
                        { MigrationItemColumnName.Notes, false },
                        { MigrationItemColumnName.Channels, false },
                        { MigrationItemColumnName.DocumentsDestinationPath, false },
                        { MigrationItemColumnName.LinksParser, false },
                    }
                },
            };

    /// <summary>
    /// For each column, lists the export user types (Item1) and the import user types (Item2) for
    /// which a visible column stays on; GetFieldsConfiguration needs both lists to contain the
    /// pair's types. Columns without an entry, such as Name or Password, are not narrowed by user
    /// type. Channels is the only entry whose two lists differ. EmailSize and FilesSize are not
    /// among the columns GetVisibleColumns returns, so configurations built from those rows never
    /// include them, but IsExportTypeSupportColumn can still query them.
    /// </summary>
    private static readonly Dictionary<
            MigrationItemColumnName,
            Tuple<List<UserType>, List<UserType>>>
        MigrationItemPropertiesMap =
            new()
            {
                {
                    MigrationItemColumnName.Mail,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType>
                        {
                            UserType.Mailbox,
                            UserType.Archive,
                            UserType.Mail,
                            UserType.ExchangeArchive,
                            UserType.AzureTenantAll,
                            UserType.OneMail,
                            UserType.KonsolMail
                        },
                        new List<UserType>
                        {
                            UserType.Mailbox,
                            UserType.Archive,
                            UserType.Mail,
                            UserType.ExchangeArchive,
                            UserType.AzureTenantAll,
                            UserType.OneMail,
                            UserType.KonsolMail
                        })
                },
                {
                    MigrationItemColumnName.Contacts,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType>
                        {
                            UserType.Mailbox,
                            UserType.Archive,
                            UserType.Mail,
                            UserType.ExchangeArchive,
                            UserType.AzureTenantAll,
                            UserType.OneMail,
                            UserType.KonsolMail
                        },
                        new List<UserType>
                        {
                            UserType.Mailbox,
                            UserType.Archive,
                            UserType.Mail,
                            UserType.ExchangeArchive,
                            UserType.AzureTenantAll,
                            UserType.OneMail,
                            UserType.KonsolMail
                        })
                },
                {
                    MigrationItemColumnName.Calendar,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType>
                        {
                            UserType.Mailbox,
                            UserType.Archive,
                            UserType.Mail,
                            UserType.ExchangeArchive,
                            UserType.AzureTenantAll,
                            UserType.OneMail,
                            UserType.KonsolMail
                        },
                        new List<UserType>
                        {
                            UserType.Mailbox,
                            UserType.Archive,
                            UserType.Mail,
                            UserType.ExchangeArchive,
                            UserType.AzureTenantAll,
                            UserType.OneMail,
                            UserType.KonsolMail
                        })
                },
                {
                    MigrationItemColumnName.Tasks,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType> { UserType.Mailbox, UserType.Archive, UserType.Mail },
                        new List<UserType> { UserType.Mailbox, UserType.Archive, UserType.Mail })
                },
                {
                    MigrationItemColumnName.Drive,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType> { UserType.Drive, UserType.AzureTenantAll },
                        new List<UserType> { UserType.Drive, UserType.AzureTenantAll })
                },
                {
                    MigrationItemColumnName.Sites,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType> { UserType.Drive, UserType.TeamSite },
                        new List<UserType> { UserType.Drive, UserType.TeamSite })
                },
                {
                    MigrationItemColumnName.Channels,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType> { UserType.Group, UserType.All },
                        new List<UserType> { UserType.TeamDrive, UserType.All })
                },
                {
                    // the environment scan's mail size: the types whose mail is read
                    MigrationItemColumnName.EmailSize,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType> { UserType.Mailbox, UserType.Archive, UserType.Mail, UserType.ExchangeArchive, UserType.AzureTenantAll, UserType.OneMail, UserType.KonsolMail },
                        new List<UserType> { UserType.Mailbox, UserType.Archive, UserType.Mail, UserType.ExchangeArchive, UserType.AzureTenantAll, UserType.OneMail, UserType.KonsolMail })
                },
                {
                    // the environment scan's files size: the types whose drive or sites are read
                    MigrationItemColumnName.FilesSize,
                    new Tuple<List<UserType>, List<UserType>>(
                        new List<UserType> { UserType.Drive, UserType.AzureTenantAll, UserType.TeamSite },
                        new List<UserType> { UserType.Drive, UserType.AzureTenantAll, UserType.TeamSite })
                },
            };

    /// <summary>
    /// Holds the allowed export and import user types per platform pair, keyed by the
    /// "{SourcePlatform}_{DestinationPlatform}" enum names that the private
    /// GetPossibleFieldsConfigurationKey builds, e.g. "GoogleApps_GoogleVault". Every method reads
    /// it with the indexer, so a pair without an entry throws KeyNotFoundException instead of
    /// yielding an empty list.
    /// </summary>
    private static readonly Dictionary<string, MigrationUserTypes> PossibleMigrationDestinationItemProperties;

    /// <summary>
    /// Returns the columns shown for a source/destination pair. The result is true only where the
    /// source table and the destination or override visibility are both true. Example: Azure to
    /// Microsoft gives Drive true &amp;&amp; false = false.
    /// </summary>
    /// <summary>A row that shows every column of the tables (a fresh one, so callers may change it).</summary>
    private static Dictionary<MigrationItemColumnName, bool> AllColumnsVisible() =>
        SourcePlatformColumns.Values.First().Keys.ToDictionary(k => k, k => true);

    /// <summary>
    /// Builds the platform-level visibility in three steps: pick the source and destination rows,
    /// replace or adjust the destination side for a few pairs, then AND the two key by key. The
    /// result has exactly the source row's keys. The final AND indexes the destination side, so any
    /// row or override used here must carry all seventeen columns, or the lookup throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<MigrationItemColumnName, bool> GetVisibleColumns(MigrationPlatformExport source,
        MigrationPlatformImport destination, RecoverableItemsMigration recoverableItemsMigration,
        bool destinationFolderOption)
    {
        // The tables are keyed by SourcePlatform and DestinationPlatform, not by the export and
        // import enums, so both arguments are mapped first.
        var sourcePlatform = source.MapSourcePlatformByMigrationPlatformExport();
        var destinationPlatform = destination.MapDestinationPlatformByMigrationPlatformImport();

        // The tables narrow the columns of the platforms they list; a platform without a row
        // (IMAP, Zimbra, Dropbox, Box, PST, Amazon S3 ... as source, Amazon S3, Google ... as
        // destination) shows every column, as the older tables did for them.
        var migrationPlatformColumns = SourcePlatformColumns.TryGetValue(sourcePlatform, out var sourceRow) ? sourceRow : AllColumnsVisible();
        var expectedColumnVisibility = DestinationPlatformColumns.TryGetValue(destinationPlatform, out var destinationRow) ? destinationRow : AllColumnsVisible();

        // A file system source gets its own rule and skips the default branch below. Its
        // destination side therefore keeps the row's DocumentsDestinationPath value unless the
        // override applies.
        if (sourcePlatform == SourcePlatform.FileSystem)
        {
            switch (destination)
            {
                // The discard pattern only carries the when clause. When
                // destination.IsImportPlatformO365AndExchange2007Plus() holds, the destination
                // side becomes a row that shows every column except Sites and LinksParser, with
                // DocumentsDestinationPath following the option. ANDed with the FileSystem source
                // row, this shows ImportName, Name, Description and DocumentsPath; ExportName
                // stays hidden because the source row has it false. For any other destination no
                // case matches, and the destination row is used as it stands.
                case var _ when destination.IsImportPlatformO365AndExchange2007Plus():
                    expectedColumnVisibility = CreateColumnVisibilityDictionary(
                        true, true, true, true, true, true, true, true, true, true, true, true, false, true, true,
                        destinationFolderOption, false);
                    break;
            }
        }
        else
        {
            switch (sourcePlatform)
            {
                // This override applies only to ExchangeNew, Office and Office365OnlineArchive
                // sources with a GoogleVault destination and a recoverable items setting other
                // than None; an Exchange source does not take it. Example: Office to GoogleVault
                // with recoverable items on gives Contacts true && false = false and Calendar true
                // && true = true. With None, the default branch keeps the GoogleVault row, and
                // Contacts stays true.
                case SourcePlatform.ExchangeNew or SourcePlatform.Office or SourcePlatform.Office365OnlineArchive
                    when destinationPlatform == DestinationPlatform.GoogleVault &&
                         recoverableItemsMigration != RecoverableItemsMigration.None:
                    expectedColumnVisibility = CreateColumnVisibilityDictionary(
                        true, true, true, true, true, true, true, true, false, true, false, false, false, false, true,
                        destinationFolderOption, false);
                    break;
                default:
                {
                    // Every other pair keeps its destination row, and only the
                    // DocumentsDestinationPath value is set to the option. Every source row has
                    // that column false, so the option can show it only for a source without a
                    // row.
                    if (expectedColumnVisibility.ContainsKey(MigrationItemColumnName.DocumentsDestinationPath))
                    {
                        expectedColumnVisibility[MigrationItemColumnName.DocumentsDestinationPath] =
                            destinationFolderOption;
                    }
                    else
                    {
                        expectedColumnVisibility.Add(MigrationItemColumnName.DocumentsDestinationPath,
                            destinationFolderOption);
                    }

                    break;
                }
            }
        }

        // For a GoogleApps source, Channels on the source side follows whether the destination is
        // a Google import. It still needs the destination side to be true, which none of the three
        // destination rows are, so it can show only for a destination without a row.
        if (sourcePlatform == SourcePlatform.GoogleApps)
        {
            migrationPlatformColumns[MigrationItemColumnName.Channels] = destination.IsGoogleImport();
        }

        // Key-by-key AND, e.g. ExchangeNew to GoogleVault with recoverable items None gives Mail
        // true && true = true and Tasks true && false = false. ToDictionary returns a new
        // dictionary, so callers can change the result without touching the tables.
        return migrationPlatformColumns
            .ToDictionary(r => r.Key, r => r.Value && expectedColumnVisibility[r.Key]);
    }

    /// <summary>
    /// Builds a full seventeen-column destination row from positional flags in table order. Every
    /// argument is a bool, so swapping two arguments at a call site still compiles and silently
    /// moves a value to another column; check each call against this order.
    /// </summary>
    private static Dictionary<MigrationItemColumnName, bool> CreateColumnVisibilityDictionary(bool exportName,
        bool importName, bool name, bool description, bool password, bool documentsPath, bool archivePath, bool mail,
        bool contacts, bool calendar, bool tasks, bool drive, bool sites, bool notes, bool channels,
        bool documentsDestinationPath, bool linkParser)
    {
        return new Dictionary<MigrationItemColumnName, bool>()
        {
            { MigrationItemColumnName.ExportName, exportName },
            { MigrationItemColumnName.ImportName, importName },
            { MigrationItemColumnName.Name, name },
            { MigrationItemColumnName.Description, description },
            { MigrationItemColumnName.Password, password },
            { MigrationItemColumnName.DocumentsPath, documentsPath },
            { MigrationItemColumnName.ArchivePath, archivePath },
            { MigrationItemColumnName.Mail, mail },
            { MigrationItemColumnName.Contacts, contacts },
            { MigrationItemColumnName.Calendar, calendar },
            { MigrationItemColumnName.Tasks, tasks },
            { MigrationItemColumnName.Drive, drive },
            { MigrationItemColumnName.Sites, sites },
            { MigrationItemColumnName.Notes, notes },
            { MigrationItemColumnName.Channels, channels },
            { MigrationItemColumnName.DocumentsDestinationPath, documentsDestinationPath },
            { MigrationItemColumnName.LinksParser, linkParser }
        };
    }

    /// <summary>
    /// Maps both platforms to the table enums the same way GetVisibleColumns does, then delegates
    /// to the enum overload.
    /// </summary>
    public static List<UserType> GetAllowedImportTypes(MigrationPlatformExport source,
        MigrationPlatformImport destination)
    {
        var sourcePlatform = source.MapSourcePlatformByMigrationPlatformExport();
        var destinationPlatform = destination.MapDestinationPlatformByMigrationPlatformImport();

        return GetAllowedImportTypes(sourcePlatform, destinationPlatform);
    }

    /// <summary>
    /// Returns the list stored in the map as it is, so every caller receives the same list
    /// instance.
    /// </summary>
    public static List<UserType> GetAllowedImportTypes(SourcePlatform source, DestinationPlatform destination)
    {
        // source platform -> destination platform -> import user types
        var sourceDestination = GetPossibleFieldsConfigurationKey(source, destination);

        return PossibleMigrationDestinationItemProperties[sourceDestination].ImportTypes;
    }

    public static List<UserType> GetAllowedExportTypes(MigrationPlatformExport source,
        MigrationPlatformImport destination)
    {
        var sourcePlatform = source.MapSourcePlatformByMigrationPlatformExport();
        var destinationPlatform = destination.MapDestinationPlatformByMigrationPlatformImport();

        return GetAllowedExportTypes(sourcePlatform, destinationPlatform);
    }

    /// <summary>
    /// Export counterpart of the method above; it reads ExportTypes from the same entry.
    /// </summary>
    public static List<UserType> GetAllowedExportTypes(SourcePlatform source,
        DestinationPlatform destination)
    {
        // source platform -> destination platform -> export user types
        var sourceDestination = GetPossibleFieldsConfigurationKey(source, destination);

        return PossibleMigrationDestinationItemProperties[sourceDestination].ExportTypes;
    }

    /// <summary>
    /// Single-pair entry point: computes the platform visibility, then narrows it for one export
    /// and import type. Unlike the bulk methods, it does not check that the types are among the
    /// allowed ones, so any pair gets a result.
    /// </summary>
    public static Dictionary<MigrationItemColumnName, bool> GetFieldsConfiguration(
        MigrationPlatformExport source,
        MigrationPlatformImport destination,
        UserType exportType,
        UserType importType,
        RecoverableItemsMigration recoverableItemsMigration,
        bool destinationFolderOption = false)
    {
        var visibleColumns =
            GetVisibleColumns(source, destination, recoverableItemsMigration, destinationFolderOption);

        return GetFieldsConfiguration(visibleColumns, exportType, importType, source, destination,
            destinationFolderOption);
    }

    /// <summary>
    /// Narrows a platform visibility row for one export and import type pair, then applies fixed
    /// rules in order. A later rule overwrites an earlier one on the same column, so the closing
    /// Mailbox-to-Directory rule has the last word on Channels.
    /// </summary>
    public static Dictionary<MigrationItemColumnName, bool> GetFieldsConfiguration(
        Dictionary<MigrationItemColumnName, bool> filteredByPlatforms,
        UserType exportType,
        UserType importType,
        MigrationPlatformExport source,
        MigrationPlatformImport destination,
        bool destinationFolderOption)
    {
        // Works on a copy because the bulk methods pass the same visibleColumns to every type
        // pair; changing the argument would carry one pair's result into the next.
        var fieldsStateConfiguration =
            new Dictionary<MigrationItemColumnName, bool>(filteredByPlatforms);

        foreach (var fieldState in filteredByPlatforms)
        {
            // Hidden columns stay false, and columns without a map entry keep their platform value
            // untouched.
            if (!fieldState.Value || !MigrationItemPropertiesMap.ContainsKey(fieldState.Key))
            {
                continue;
            }

            // A visible column stays on only if the export type is in Item1 and the import type is
            // in Item2. Example: Channels with export Group and import TeamDrive is true. Export
            // TeamDrive with import Group is false, because Item1 holds only Group and All and
            // Item2 holds only TeamDrive and All.
            fieldsStateConfiguration[fieldState.Key] =
                MigrationItemPropertiesMap[fieldState.Key].Item1.Contains(exportType) &&
                MigrationItemPropertiesMap[fieldState.Key].Item2.Contains(importType);
        }

        var isExchangeWSExport = source.IsExchangeWSExportPlatform();
        var isImapBasedImport = source.IsImapBasedExportPlatform();

        // With an Exchange web services or IMAP-based source and import type All, Password is
        // switched on even where the platform rows hid it.
        if ((isExchangeWSExport || isImapBasedImport) && importType == UserType.All)
        {
            fieldsStateConfiguration[MigrationItemColumnName.Password] = true;
        }


        // A Google export to a non-Google import with import type Mailbox hides Channels, whatever
        // the type map gave.
        if (source.IsGoogleExport() && !destination.IsGoogleImport())
        {
            if (importType == UserType.Mailbox)
            {
                fieldsStateConfiguration[MigrationItemColumnName.Channels] = false;
            }
        }

        // Google to Google sets Channels outright: true for Directory to Directory or Mailbox to
        // Mailbox, false for every other pair. This can turn Channels on even where the platform
        // rows or the map hid it. For example, Mailbox to Mailbox gets false from the map, because
        // neither Channels list holds Mailbox, and then true here.
        if (destination.IsGoogleImport()
            && source.IsGoogleExport())
        {
            if (importType is UserType.Directory
                && exportType is UserType.Directory)
            {
                fieldsStateConfiguration[MigrationItemColumnName.Channels] = true;
            }
            else if (exportType is UserType.Mailbox
                     && importType is UserType.Mailbox)
            {
                fieldsStateConfiguration[MigrationItemColumnName.Channels] = true;
            }
            else
            {
                fieldsStateConfiguration[MigrationItemColumnName.Channels] = false;
            }
        }

        // Applied last, so for a Mailbox export and Directory import Channels ends false on every
        // platform pair.
        if (exportType == UserType.Mailbox && importType == UserType.Directory)
        {
            fieldsStateConfiguration[MigrationItemColumnName.Channels] = false;
        }

        return fieldsStateConfiguration;
    }

    /// <summary>
    /// Gives the same keys and values as GetPossibleFieldsConfiguration, but it reads the allowed
    /// type lists straight from the map and builds each key inline. Every export type is paired
    /// with every import type: three export and two import types give six entries. An empty list
    /// gives an empty dictionary, and a duplicate type only overwrites its own key.
    /// </summary>
    public static Dictionary<string, Dictionary<MigrationItemColumnName, bool>>
        GetFullColumnsConfiguration(MigrationPlatformExport source,
            MigrationPlatformImport destination,
            RecoverableItemsMigration recoverableItemsMigration, bool destinationFolderOption)
    {
        var sourcePlatform = source.MapSourcePlatformByMigrationPlatformExport();
        var destinationPlatform = destination.MapDestinationPlatformByMigrationPlatformImport();
        var sourceDestinationKey = GetPossibleFieldsConfigurationKey(sourcePlatform, destinationPlatform);

        var sourceDestinationExportUserTypes =
            PossibleMigrationDestinationItemProperties[sourceDestinationKey].ExportTypes;
        var sourceDestinationImportUserTypes =
            PossibleMigrationDestinationItemProperties[sourceDestinationKey].ImportTypes;

        var visibleColumns =
            GetVisibleColumns(source, destination, recoverableItemsMigration, destinationFolderOption);

        var configuration = new Dictionary<string, Dictionary<MigrationItemColumnName, bool>>();
        foreach (var exportType in sourceDestinationExportUserTypes)
        {
            foreach (var importType in sourceDestinationImportUserTypes)
            {
                // The key uses the numeric enum values, e.g. export value 2 and import value 5
                // give "2_5". This matches GetPossibleFieldsConfigurationKey(UserType, UserType),
                // so callers can look a pair up with it.
                configuration[$"{(int)exportType}_{(int)importType}"] = GetFieldsConfiguration(visibleColumns, exportType,
                    importType, source, destination, destinationFolderOption);
            }
        }

        return configuration;
    }

    /// <summary>
    /// Gets the allowed types through the public lookups; otherwise it works like
    /// GetFullColumnsConfiguration.
    /// </summary>
    public static Dictionary<string, Dictionary<MigrationItemColumnName, bool>>
        GetPossibleFieldsConfiguration(MigrationPlatformExport source,
            MigrationPlatformImport destination,
            RecoverableItemsMigration recoverableItemsMigration, bool destinationFolderOption)
    {
        List<UserType> destinationImportUserTypes =
            GetAllowedImportTypes(source, destination);

        List<UserType> destinationExportUserTypes =
            GetAllowedExportTypes(source, destination);

        var configuration = new Dictionary<string, Dictionary<MigrationItemColumnName, bool>>();

        var visibleColumns =
            GetVisibleColumns(source, destination, recoverableItemsMigration, destinationFolderOption);

        foreach (var exportUserType in destinationExportUserTypes)
        {
            foreach (var importUserType in destinationImportUserTypes)
            {
                string key = GetPossibleFieldsConfigurationKey(exportUserType, importUserType);
                configuration[key] = GetFieldsConfiguration(visibleColumns, exportUserType, importUserType, source,
                    destination, destinationFolderOption);
            }
        }

        return configuration;
    }

    /// <summary>
    /// Uses the numeric enum values, whereas the platform overload below uses member names. A
    /// renamed UserType member therefore keeps its key, but a renumbered one changes it.
    /// </summary>
    public static string GetPossibleFieldsConfigurationKey(UserType exportType, UserType importType)
    {
        return $"{(int)exportType}_{(int)importType}";
    }

    /// <summary>
    /// Checks only the export list (Item1). The column must have a map entry, so a column such as
    /// Name throws KeyNotFoundException.
    /// </summary>
    public static bool IsExportTypeSupportColumn(UserType exportType, MigrationItemColumnName columnName)
    {
        return MigrationItemPropertiesMap[columnName].Item1.Contains(exportType);
    }

    /// <summary>
    /// Uses enum member names, e.g. "GoogleApps_GoogleVault", so renaming a SourcePlatform or
    /// DestinationPlatform member changes the key the map must hold.
    /// </summary>
    private static string GetPossibleFieldsConfigurationKey(SourcePlatform source, DestinationPlatform destination)
    {
        return $"{source}_{destination}";
    }

    /// <summary>
    /// Only a JiveForums source with a Forums export changes the import type: a Google import gets
    /// DiscussionsImport, Office365CommunityDiscussions gets Correspondence, and any other
    /// destination gets Mailbox. The passed importType is ignored in that case and returned
    /// unchanged in every other case.
    /// </summary>
    public static UserType MapImportTypeNoneDefault(
        MigrationPlatformExport source,
        MigrationPlatformImport destination,
        UserType exportType,
        UserType importType)
    {
        if (source == MigrationPlatformExport.JiveForums && exportType == UserType.Forums)
        {
            if (destination.IsGoogleImport())
            {
                return UserType.DiscussionsImport;
            }
            else if (destination == MigrationPlatformImport.Office365CommunityDiscussions)
            {
                return UserType.Correspondence;
            }
            else
            {
                return UserType.Mailbox;
            }
        }

        return importType;
    }

    /// <summary>
    /// Pairs the export and import type lists stored per platform pair in
    /// PossibleMigrationDestinationItemProperties; the lookups return these lists directly.
    /// </summary>
    private sealed class MigrationUserTypes
    {
        public MigrationUserTypes(List<UserType> exportTypes, List<UserType> importTypes)
        {
            ExportTypes = exportTypes;
            ImportTypes = importTypes;
        }

        public List<UserType> ExportTypes { get; set; }

        public List<UserType> ImportTypes { get; set; }
    }
}
