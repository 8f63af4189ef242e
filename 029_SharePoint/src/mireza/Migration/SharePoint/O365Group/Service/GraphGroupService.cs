/*
 * Checks that a Microsoft 365 group exists and undoes group permissions recorded in
 * O365GroupHelper.PermissionsToRemove. TestO365Group builds a reader from a fresh
 * ConfigurationResolver and passes the result to O365GroupHelper.IsValidGroup.
 * CheckRemoveAdminO365Group decides whether the source side, the export side or both need cleanup
 * and builds a writer for each. RemoveAdminFromO365Group then walks the matching entries and
 * removes the user once per recorded permission, logging failures instead of rethrowing them. The
 * pending list lives on O365GroupHelper as shared state, and nothing here clears it.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using MoreLinq;
using NLog;
using System;
using System.Linq;

namespace mireza.Migration.SharePoint.O365Group.Service
{
    public class GraphGroupService : IGraphGroupService
    {
        #region Private Members

        /// <summary>
        /// One static logger is shared by all instances, and removal failures are reported here
        /// instead of being thrown.
        /// </summary>
        private static readonly Logger log = LogManager.GetLogger("GraphGroupService");

        /// <summary>
        /// The migration configuration.
        /// </summary>
        private readonly Configuration _configuration;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Stores the configuration as given; each public call builds its own resolvers and Graph
        /// clients from it.
        /// </summary>
        public GraphGroupService(Configuration configuration)
        {
            _configuration = configuration;
        }

        #endregion Constructors

        #region IGraphGroupService

        /// <summary>
        /// Tests an o365 Group exists
        /// </summary>
        /// <param name="o365GroupEmail">Email address of the group being tested</param>
        public void TestO365Group(string o365GroupEmail, bool checkIsSharePointTestShouldRun)
        {
            // A reader is built per call from a source-side resolver; the factory returns null
            // without modern authentication, and the helper then reports the group as not found.
            var graphServiceFactory = new GraphServiceFactory();
            var configurationResolver = new ConfigurationResolver(_configuration, false, checkIsSharePointTestShouldRun);
            var serviceReader = graphServiceFactory.CreateServiceReader(configurationResolver);

            var group = serviceReader?.GetInternalGroupByEmail(o365GroupEmail);

            O365GroupHelper.IsValidGroup(group, o365GroupEmail);
        }

        /// <summary>
        /// Removes the permissions that were added to o365 Groups.
        /// </summary>
        /// <param name="userConfiguration">The user configuration being processed.</param>
        public void CheckRemoveAdminO365Group(UserConfiguration userConfiguration)
        {
            // Nothing was recorded as added, so there is nothing to undo and no Graph client is
            // built.
            if (O365GroupHelper.PermissionsToRemove.Count == 0)
            {
                return;
            }

            var graphServiceFactory = new GraphServiceFactory();
            IGraphServiceWriter serviceWriter = null;

            // source
            if (!string.IsNullOrEmpty(_configuration.MicrosoftGraphClientId) &&
                userConfiguration.ObjectType == UserType.Both ||
                userConfiguration.ObjectType == UserType.OnlyMigration ||
                O365GroupHelper.PermissionsToRemove.Any(p => !p.IsExport)) //Not export
            {
                // Because && binds tighter than ||, this branch runs when the source client id is
                // set and ObjectType is Both, when ObjectType is OnlyMigration, or when any
                // pending entry is not an export one. The false argument matches isExport false
                // below.
                var configurationResolver = new ConfigurationResolver(_configuration, false, true);
                serviceWriter = graphServiceFactory.CreateServiceWriter(configurationResolver);
                RemoveAdminFromO365Group(serviceWriter, false);
            }

            // destination for export configurations
            if (!string.IsNullOrEmpty(_configuration.MicrosoftGraphClientIdExport) &&
                userConfiguration.ExportObjectType == UserType.Both ||
                userConfiguration.ExportObjectType == UserType.OnlyMigration ||
                O365GroupHelper.PermissionsToRemove.Any(p => p.IsExport)) //Export
            {
                // Uses the same precedence as the source branch, with the export client id,
                // ExportObjectType and export entries. Both branches can run in one call, and each
                // handles only its own entries.
                var configurationResolver = new ConfigurationResolver(_configuration, true, true);
                serviceWriter = graphServiceFactory.CreateServiceWriter(configurationResolver);
                RemoveAdminFromO365Group(serviceWriter, true);
            }
        }

        /// <summary>
        /// Walks only the entries whose IsExport equals isExport and makes one writer call per
        /// recorded permission value; a failing call is logged and the loop moves on to the next
        /// value.
        /// </summary>
        private void RemoveAdminFromO365Group(IGraphServiceWriter serviceWriter, bool isExport)
        {
            foreach (var group in O365GroupHelper.PermissionsToRemove.Where(p => p.IsExport == isExport))
            {
                foreach (var value in group.PermissionsAdded)
                {
                    // Values are compared by ordinal equality, and a value matching neither
                    // constant is skipped.
                    if (Constants.OwnersProperty.Equals(value))
                    {
                        try
                        {
                            serviceWriter.RemoveGroupMember(group.GroupId, group.ActiveDirectoryUserId);
                        }
                        catch (Exception ex)
                        {
                            string msg = "Failed to remove {0} from group {1} as Member. Error {2}";
                            log.Error(ex, msg, group.ActiveDirectoryUserId, group.GroupId);
                        }
                        // Once a value has matched the owners constant it needs no further check.
                        continue;
                    }

                    if (Constants.MembersProperty.Equals(value))
                    {
                        try
                        {
                            // Unlike RemoveGroupMember, this call takes the user id first and the
                            // group id second.
                            serviceWriter.RemoveGroupOwner(group.ActiveDirectoryUserId, group.GroupId);
                        }
                        catch (Exception ex)
                        {
                            string msg = "Failed to remove {0} from group {1} as Owner. Error {2}";
                            log.Error(ex, msg, group.ActiveDirectoryUserId, group.GroupId);
                        }
                    }
                }
            }
        }

        #endregion IGraphGroupService
    }
}
