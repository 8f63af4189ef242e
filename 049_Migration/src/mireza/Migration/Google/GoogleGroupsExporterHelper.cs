/*
 * Serves group data for the export side by delegating to a Google admin service created for the
 * configured export domain and admin. Each call logs any failure and rethrows it unchanged.
 */
using mireza.Migration.Core.Groups;
using mireza.Migration.Google;
using NLog;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Google
{
  public class GoogleGroupsExporterHelper : BaseGroupExporterHelper
  {
    private GoogleAdminService service;

    public GoogleGroupsExporterHelper(Core.Configuration configuration) : base(configuration)
    {
      // The service is built once per helper in the constructor, so a failure to create it
      // surfaces when the helper is constructed.
      service = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);
    }

    private NLog.Logger logger = LogManager.GetLogger("GoogleGroupsExporterHelper");

    public override Core.InternalSystemGroup GetGroup(string groupId)
    {
      try
      {
        return service.GetGroup(groupId);
      }
      catch (Exception ex) 
      {
        logger.Error(ex, "An error occurred getting group");
        throw;
      }
    }

    public override IEnumerable<Core.InternalSystemGroup> GetGroups()
    {
      try
      {
        // Returns the service's enumerable directly, so the try block only catches errors raised
        // before the sequence is handed back.
        return service.GetGroups(string.Empty, null, false);
      }
      catch (Exception ex)
      {
        logger.Error(ex, "An error occurred getting groups");
        throw;
      }
    }
  }
}
