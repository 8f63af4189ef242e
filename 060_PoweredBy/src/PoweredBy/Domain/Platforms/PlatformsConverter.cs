/*
 * Translates between the application's SourcePlatform and DestinationPlatform values and the
 * migration core's MigrationPlatformExport and MigrationPlatformImport values, in both directions.
 * The forward maps collapse several application values onto one core value, so a round trip does
 * not always return the starting value. The reverse maps first consult PlatformVersionHelper to
 * fold Exchange versions together, then fall through to a switch. Any value without an arm throws
 * NotSupportedException. The two info getters chain a reverse map with a reflection lookup of
 * PlatformAttribute on the resulting enum field.
 */
using System;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Platforms;


public static class PlatformsConverter
{ 
    public static MigrationPlatformExport MapMigrationPlatformExportBySourcePlatform(
        SourcePlatform sourcePlatform)
    {
        // Exchange and ExchangeNew both become Exchange2010, so mapping Exchange back yields
        // whatever the reverse map gives for Exchange2010. Scalix and OracleCommunications have
        // reverse arms but no arm here, so passing them throws.
        return sourcePlatform switch
        {
            SourcePlatform.Exchange => MigrationPlatformExport.Exchange2010,
            SourcePlatform.ExchangeNew => MigrationPlatformExport.Exchange2010,
            SourcePlatform.GoogleApps => MigrationPlatformExport.GoogleAppsMigration,
            SourcePlatform.GroupWise => MigrationPlatformExport.GroupWise,
            SourcePlatform.Imap => MigrationPlatformExport.Imap,
            SourcePlatform.Lotus => MigrationPlatformExport.LotusNotes,
            SourcePlatform.Office => MigrationPlatformExport.Office365,
            SourcePlatform.Zimbra => MigrationPlatformExport.Zimbra,
            SourcePlatform.FileSystem => MigrationPlatformExport.FileSystem,
            SourcePlatform.Box => MigrationPlatformExport.Box,
            SourcePlatform.Dropbox => MigrationPlatformExport.Dropbox,
            SourcePlatform.Pst => MigrationPlatformExport.Pst,
            SourcePlatform.MailArchive => MigrationPlatformExport.MailArchive,
            SourcePlatform.Office365OnlineArchive => MigrationPlatformExport.ExchangeOnlineArchive,
            SourcePlatform.SharePoint => MigrationPlatformExport.SharePoint,
            SourcePlatform.AzureStorage => MigrationPlatformExport.AzureStorage,
            SourcePlatform.GoogleCloudStorage => MigrationPlatformExport.GoogleCloudStorage,
            SourcePlatform.AmazonStorage => MigrationPlatformExport.AmazonStorage,
            SourcePlatform.HostedExchange => MigrationPlatformExport.HostedExchange,
            SourcePlatform.GoogleVault => MigrationPlatformExport.GoogleVault,
            SourcePlatform.GoogleTakeout => MigrationPlatformExport.GoogleTakeout,
            SourcePlatform.DummyPlatform => MigrationPlatformExport.DummyPlatform,
            _ => throw new NotSupportedException($"Unknown export platform {sourcePlatform}")
        };
    }

    /// <summary>
    /// Works in two stages: an Exchange pre-check that may return early, then a plain switch for
    /// every other platform.
    /// </summary>
    public static SourcePlatform MapSourcePlatformByMigrationPlatformExport(
        this MigrationPlatformExport migrationPlatform)
    {
        switch (migrationPlatform)
        {
            // Exchange2003 and Exchange2007 return Exchange before the helper is asked, so neither
            // can ever become ExchangeNew.
            case MigrationPlatformExport.Exchange2003:
            case MigrationPlatformExport.Exchange2007:
                return SourcePlatform.Exchange;
            default:
                // Any other export value that the helper reports as Exchange 2007 or later becomes
                // ExchangeNew. Otherwise break falls through to the switch below, which has no
                // Exchange arms, so an Exchange value the helper rejects throws.
                if (PlatformVersionHelper.IsExportPlatformExchange2007Plus(migrationPlatform))
                    return SourcePlatform.ExchangeNew;
                break;
        }
        
        // Versioned values collapse to one application value; for example, GroupWise65,
        // GroupWise70, GroupWise80, GroupWise2014 and plain GroupWise all map to GroupWise.
        return migrationPlatform switch
        {
            MigrationPlatformExport.DummyPlatform => SourcePlatform.DummyPlatform,
            MigrationPlatformExport.GoogleAppsMigration => SourcePlatform.GoogleApps,
            MigrationPlatformExport.GoogleVault => SourcePlatform.GoogleVault,
            MigrationPlatformExport.GroupWise65 or MigrationPlatformExport.GroupWise70 or MigrationPlatformExport.GroupWise80 or MigrationPlatformExport.GroupWise2014 => SourcePlatform.GroupWise,
            MigrationPlatformExport.GroupWise => SourcePlatform.GroupWise,
            MigrationPlatformExport.Imap => SourcePlatform.Imap,
            MigrationPlatformExport.LotusNotes => SourcePlatform.Lotus,
            MigrationPlatformExport.Office365 => SourcePlatform.Office,
            MigrationPlatformExport.Zimbra => SourcePlatform.Zimbra,
            MigrationPlatformExport.FileSystem => SourcePlatform.FileSystem,
            MigrationPlatformExport.Box => SourcePlatform.Box,
            MigrationPlatformExport.Dropbox => SourcePlatform.Dropbox,
            MigrationPlatformExport.Pst => SourcePlatform.Pst,
            MigrationPlatformExport.MailArchive => SourcePlatform.MailArchive,
            MigrationPlatformExport.ExchangeOnlineArchive => SourcePlatform.Office365OnlineArchive,
            MigrationPlatformExport.SharePoint2010 => SourcePlatform.SharePoint,
            MigrationPlatformExport.SharePoint2013 => SourcePlatform.SharePoint,
            MigrationPlatformExport.SharePoint2016 => SourcePlatform.SharePoint,
            MigrationPlatformExport.SharePoint => SourcePlatform.SharePoint,
            MigrationPlatformExport.AzureStorage => SourcePlatform.AzureStorage,
            MigrationPlatformExport.AmazonStorage => SourcePlatform.AmazonStorage,
            MigrationPlatformExport.GoogleCloudStorage => SourcePlatform.GoogleCloudStorage,
            MigrationPlatformExport.HostedExchange => SourcePlatform.HostedExchange,
            MigrationPlatformExport.GoogleTakeout => SourcePlatform.GoogleTakeout,
            MigrationPlatformExport.Scalix => SourcePlatform.Scalix,
            MigrationPlatformExport.OracleCommunications => SourcePlatform.OracleCommunications,
            _ => throw new NotSupportedException($"Unknown migration platform {migrationPlatform}")
        };
    }

    /// <summary>
    /// Only eight destinations are mapped, and both Exchange and Office become Office365; any other
    /// destination throws.
    /// </summary>
    public static MigrationPlatformImport MapMigrationPlatformImportByDestinationPlatform(
        DestinationPlatform destinationPlatform)
    {
        return destinationPlatform switch
        {
            DestinationPlatform.Exchange => MigrationPlatformImport.Office365,
            DestinationPlatform.GoogleApps => MigrationPlatformImport.GoogleApps,
            DestinationPlatform.GoogleVault => MigrationPlatformImport.GoogleVault,
            DestinationPlatform.Office => MigrationPlatformImport.Office365,
            DestinationPlatform.Office365OnlineArchive => MigrationPlatformImport.ExchangeOnlineArchive,
            DestinationPlatform.AzureStorage => MigrationPlatformImport.AzureStorage,
            DestinationPlatform.AmazonStorage => MigrationPlatformImport.AmazonStorage,
            DestinationPlatform.GoogleCloudStorage => MigrationPlatformImport.GoogleCloudStorage,
            _ => throw new NotSupportedException($"Unknown destination platform {destinationPlatform}")
        };
    }
    
    public static DestinationPlatform MapDestinationPlatformByMigrationPlatformImport(
        this MigrationPlatformImport migrationPlatform)
    {
        // The helper is asked first, so any import value it accepts returns Exchange even when a
        // switch arm below also matches it.
        if (PlatformVersionHelper.IsImportPlatformExchange2007Plus(migrationPlatform))
            return DestinationPlatform.Exchange;
        
        return migrationPlatform switch
        {
            MigrationPlatformImport.GoogleApps => DestinationPlatform.GoogleApps,
            MigrationPlatformImport.GoogleVault => DestinationPlatform.GoogleVault,
            MigrationPlatformImport.Office365 => DestinationPlatform.Office,
            MigrationPlatformImport.ExchangeOnlineArchive => DestinationPlatform.Office365OnlineArchive,
            MigrationPlatformImport.AzureStorage => DestinationPlatform.AzureStorage,
            MigrationPlatformImport.AmazonStorage => DestinationPlatform.AmazonStorage,
            MigrationPlatformImport.GoogleCloudStorage => DestinationPlatform.GoogleCloudStorage,
            _ => throw new NotSupportedException($"Unknown migration platform {migrationPlatform}")
        };
    }
    
    /// <summary>
    /// Reverse-maps the export value, then looks up the SourcePlatform field with the same name and
    /// returns its PlatformAttribute info. For example, GroupWise70 becomes GroupWise, and the
    /// attribute on that field is read. An unmapped value throws in the reverse map before any
    /// reflection runs.
    /// </summary>
    public static MigrationPlatformInfo GetSourceMigrationPlatformInfo(MigrationPlatformExport platform)
    {
        var platformModel = MapSourcePlatformByMigrationPlatformExport(platform);
        var attributes = (PlatformAttribute[])typeof(SourcePlatform).GetField(platformModel.ToString())
            .GetCustomAttributes(typeof(PlatformAttribute), false);
        // AllowMultiple is false, so there is at most one attribute; without one, the enum name is
        // used with an empty image.
        return attributes.Length > 0
            ? attributes[0].PlatformInfo
            : new MigrationPlatformInfo(platformModel.ToString(), string.Empty);
    }
    
    /// <summary>
    /// Same lookup against DestinationPlatform; for example, ExchangeOnlineArchive maps to
    /// Office365OnlineArchive, and that field's attribute supplies the info.
    /// </summary>
    public static MigrationPlatformInfo GetDestinationMigrationPlatformInfo(MigrationPlatformImport platform)
    {
        var platformModel = MapDestinationPlatformByMigrationPlatformImport(platform);
        var attributes = (PlatformAttribute[])typeof(DestinationPlatform).GetField(platformModel.ToString())
            .GetCustomAttributes(typeof(PlatformAttribute), false);
        return attributes.Length > 0
            ? attributes[0].PlatformInfo
            : new MigrationPlatformInfo(platformModel.ToString(), string.Empty);
    }
}
