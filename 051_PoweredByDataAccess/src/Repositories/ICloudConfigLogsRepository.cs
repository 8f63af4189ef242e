/*
 * Contract for cloud-config logs: all logs of one administration item, or a filtered, sorted page
 * with a total count.
 */
using mireza.Common;
using mireza.Common.Database;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public interface ICloudConfigLogsRepository : IRepository<CloudConfigLogsEntry, int>
    {
        List<CloudConfigLogsEntry> GetAll(int cloudConfigAdministrationItemId);
        TotalCloudConfigLogsEntry GetByProjectIdAndImportName(Guid projectId, string importName, Paging paging, CloudConfigLogsFilterParams filter);
    }
}
