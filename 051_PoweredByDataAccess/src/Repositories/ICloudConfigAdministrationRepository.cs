/*
 * Contract for cloud-config administration items: paged listing, setting the
 * migrate-Outlook-profile flag for one import name or many, lookup by project and import name, and
 * maps from import name to id.
 */
using mireza.Common;
using mireza.Common.Database;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public interface ICloudConfigAdministrationRepository : IRepository<CloudConfigAdministrationItemEntry, int>
    {
        TotalCloudConfigAdministrationEntry GetAll(Guid projectId, Guid? configurationId, Paging paging, string filter);
        void Update(Guid projectId, string importName, bool migrateOutlookProfile);
        /// <summary>
        /// The result maps each import name to its item id.
        /// </summary>
        Dictionary<string, int> UpdateAll(Guid projectId, List<string> importNames, List<int> ids, bool migrateOutlookProfile);
        CloudConfigAdministrationItemEntry GetByProjectIdAndImportName(Guid projectId, string importName);
        Dictionary<string, int> GetIds(Guid projectId, Guid? configurationId, string filter);
    }
}
