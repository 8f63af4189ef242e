/*
 * Records which source and destination platforms each customer has, adding one
 * AvailableHostedPlatformEntry per connection type when the customer has none for that platform
 * yet. The integer entry point casts its inputs to the export and import enums and delegates to
 * ProcessAvailableHostedPlatforms. That method reads the customer's existing entries once and
 * hands the same sequence to the export and import checks. Each check first passes its platform
 * through a parent-mapping switch. Failures in the integer entry point are logged and audited,
 * then rethrown.
 */
using System;
using System.Linq;
using mireza.Migration.Core;
using NLog;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Web.Helpers
{
  public class ConfigurationAvailableHostedPlatformHelper
  {
    /// <summary>
    /// One static logger is shared by every instance.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger( nameof( ConfigurationAvailableHostedPlatformHelper ) );

    private readonly IDataAccessDependencies _dataAccessDependencies;

    private readonly ICommonWebDependencies _webDependencies;

    /// <summary>
    /// Throws ArgumentNullException if either dependency is null, so later members can use both
    /// fields without checks.
    /// </summary>
    public ConfigurationAvailableHostedPlatformHelper( ICommonWebDependencies commonWebDependencies, IDataAccessDependencies dataAccessDependencies )
    {
      _webDependencies = commonWebDependencies ?? throw new ArgumentNullException( nameof( commonWebDependencies ) );
      _dataAccessDependencies = dataAccessDependencies ?? throw new ArgumentNullException( nameof( dataAccessDependencies ) );
    }

    /// <summary>
    /// Casting an int to an enum does not validate it, so an undefined value reaches the default
    /// branches and is stored as that same int.
    /// </summary>
    public void AddAvailableHostedPlatformsForExistingConfig( int exportPlatform, int importPlatform, Guid customerId )
    {
      // An empty customer id is rejected before any repository call;
      // ProcessAvailableHostedPlatforms repeats the check because it is public too.
      if ( customerId == Guid.Empty ) throw new ArgumentNullException( nameof( customerId ) );

      try
      {
        ProcessAvailableHostedPlatforms( ( MigrationPlatformExport ) exportPlatform, ( MigrationPlatformImport ) importPlatform, customerId );
      }
      catch ( Exception e )
      {
        // The error is logged and audited under the audit key, and then the bare throw rethrows it
        // with its original stack trace.
        _logger.Error( e );
        _webDependencies.AuditManager.AuditError( "ConfigurationCreatorHelper_Error_Exception_Raised", e );
        throw;
      }
    }

    public void ProcessAvailableHostedPlatforms( MigrationPlatformExport exportPlatform, MigrationPlatformImport importPlatform, Guid customerId )
    {
      if ( customerId == Guid.Empty ) throw new ArgumentNullException( nameof( customerId ) );
      // Fetched once and used by both checks. Each check filters on its own connection type, so an
      // export insert cannot change the import check.
      var availablePlatforms = _dataAccessDependencies.AvailableHostedPlatformRepository.GetByCustomerId( customerId );

      AddExportPlatformToDatabaseIfNotExists( exportPlatform, availablePlatforms, customerId );
      AddImportPlatformToDatabaseIfNotExists( importPlatform, availablePlatforms, customerId );
    }

    /// <summary>
    /// As the cases stand, every value comes back unchanged: the three listed cases each return
    /// themselves, and default returns its input.
    /// </summary>
    public static MigrationPlatformExport GetHostedExportPlatformParentIfExists( MigrationPlatformExport exportPlatform )
    {
      switch ( exportPlatform )
      {
        case MigrationPlatformExport.Imap:
        // Hosted variants of another platform generation, which 062's MigrationPlatformExport/Import do not have:
        // case MigrationPlatformExport.IMAP_None:
        // case MigrationPlatformExport.IMAP_Exchange:
        // case MigrationPlatformExport.IMAP_Exchange_SecondPass:
        // case MigrationPlatformExport.IMAP_Office365ApiMail:
        // case MigrationPlatformExport.IMAP_Microsoft365Mail:
        // case MigrationPlatformExport.IMAP_Microsoft365MailGraph:
          return MigrationPlatformExport.Imap;

        case MigrationPlatformExport.GoogleAppsMigration:
        // case MigrationPlatformExport.GMail_CalendarGmailDrive:
        // case MigrationPlatformExport.GMail_CalendarGmailDrive_SecondPass:
        // case MigrationPlatformExport.GMail_CalendarGmailDrive_Workspace:
          return MigrationPlatformExport.GoogleAppsMigration;

        case MigrationPlatformExport.Zimbra:
        // case MigrationPlatformExport.ZimbraNG:
        // case MigrationPlatformExport.ZimbraNG_SecondPass:
          return MigrationPlatformExport.Zimbra;
        default:
          return exportPlatform;
      }
    }

    private void AddExportPlatformToDatabaseIfNotExists( MigrationPlatformExport exportPlatform, System.Collections.Generic.IEnumerable<AvailableHostedPlatformEntry> availablePlatforms, Guid customerId )
    {
      var export = exportPlatform;
      export = GetHostedExportPlatformParentIfExists( export );

      // All is true on an empty sequence, so a customer with no Source entries always gets one.
      // Example: existing Source PlatformIds 3 and 5; an export mapping to 5 inserts nothing,
      // while one mapping to 7 inserts.
      if ( availablePlatforms.Where( e => e.ConnectionType == PlatformConnectionType.Source ).All( e => e.PlatformId != ( int ) export ) )
      {
        // CreatedOn is stored as UTC.
        _dataAccessDependencies.AvailableHostedPlatformRepository.Insert( new AvailableHostedPlatformEntry
        {
          CustomerId = customerId,
          PlatformId = ( int ) export,
          ConnectionType = PlatformConnectionType.Source,
          CreatedOn = DateTime.UtcNow
        } );
      }
    }

    /// <summary>
    /// Only Exchange is listed, and it maps to itself, so this currently returns every input
    /// unchanged.
    /// </summary>
    public static MigrationPlatformImport GetHostedImportPlatformParentIfExists( MigrationPlatformImport importPlatform )
    {
      switch ( importPlatform )
      {
        case MigrationPlatformImport.Exchange:
        // case MigrationPlatformImport.Exchange_None:
        // case MigrationPlatformImport.Exchange_SkipCalendar:
        // case MigrationPlatformImport.Exchange_MeetingRequests:
        // case MigrationPlatformImport.Exchange_SecondPass:
          return MigrationPlatformImport.Exchange;

        default:
          return importPlatform;
      }
    }

    private void AddImportPlatformToDatabaseIfNotExists( MigrationPlatformImport importPlatform, System.Collections.Generic.IEnumerable<AvailableHostedPlatformEntry> availablePlatforms, Guid customerId )
    {
      var import = importPlatform;
      import = GetHostedImportPlatformParentIfExists( import );

      // Same rule as the export check, applied to Destination entries.
      if ( availablePlatforms.Where( e => e.ConnectionType == PlatformConnectionType.Destination ).All( e => e.PlatformId != ( int ) import ) )
      {
        _dataAccessDependencies.AvailableHostedPlatformRepository.Insert( new AvailableHostedPlatformEntry
        {
          CustomerId = customerId,
          PlatformId = ( int ) import,
          ConnectionType = PlatformConnectionType.Destination,
          CreatedOn = DateTime.UtcNow
        } );
      }
    }
  }
}
