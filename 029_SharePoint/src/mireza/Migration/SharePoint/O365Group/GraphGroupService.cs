/*
 * Removes users from Office 365 groups through Microsoft Graph and checks that a group can be
 * found by email address. Group entries waiting to be removed come from the shared
 * O365GroupHelper.PermissionsToRemove collection. CheckRemoveAdminO365Group makes up to two passes
 * over that collection, one for the import side and one for the export side. Each pass gets its
 * own Graph writer and calls RemoveFromGroup, which removes members or owners one entry at a time.
 */
using System;
using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using NLog;

namespace mireza.Migration.SharePoint.O365Group
{
	/// <summary>
	/// Graph O365 Group Management
	/// </summary>
	public class GraphGroupService : Core.OneDriveSharePoint.Interfaces.IGraphGroupService
	{
		/// <summary>
		/// Used to build a ConfigurationResolver for each call, so each call reads the current
		/// settings.
		/// </summary>
		private readonly Core.Configuration _configuration;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configuration"></param>
		public GraphGroupService(Core.Configuration configuration)
		{
			_configuration = configuration;
		}

		private static readonly Logger Log = LogManager.GetLogger(ff.bpd(318998088));

		/// <summary>
		/// Test to see if the O365 group is valid.
		/// </summary>
		/// <param name="o365GroupEmail"></param>
		/// <param name="checkIsSharePointTestShouldRun"></param>
		public void TestO365Group(string o365GroupEmail, bool checkIsSharePointTestShouldRun)
		{
			IGraphServiceFactory graphService = new GraphServiceFactory();
			// With ?., a missing reader gives a null result instead of throwing, and that null is
			// still passed to IsValidGroup.
			var result = graphService.CreateServiceReader(new ConfigurationResolver(_configuration, false, checkIsSharePointTestShouldRun, true))?.GetInternalGroupByEmail(o365GroupEmail);

			O365GroupHelper.IsValidGroup(result, o365GroupEmail);
		}

		/// <summary>
		/// Remove the members/owner from the o365 group
		/// </summary>
		/// <param name="userConfiguration"></param>
		public void CheckRemoveAdminO365Group(Core.UserConfiguration userConfiguration)
		{
			// With nothing recorded, the method returns before any Graph writer is created.
			if (O365GroupHelper.PermissionsToRemove.Count == 0)
			{
				return;
			}

			IGraphServiceFactory graphService = new GraphServiceFactory();
			IGraphServiceWriter serviceWriter = null;

			// The import pass runs if any one of three things is true: a client id is set and the
			// object type is O365Group, the object type is Office365GroupFromAad, or any entry is
			// not marked for export. The export pass below is checked on its own, so both passes
			// can run.
			if ((!String.IsNullOrEmpty(_configuration.MicrosoftGraphClientId) && userConfiguration.ObjectType == Core.UserType.O365Group) ||
				(userConfiguration.ObjectType == Core.UserType.Office365GroupFromAad || O365GroupHelper.PermissionsToRemove.Any(d => d.IsExport == false)))
			{
				serviceWriter = graphService.CreateServiceWriter(new ConfigurationResolver(_configuration, false, true, true));
				RemoveFromGroup(serviceWriter, false);
			}

			if ((!String.IsNullOrEmpty(_configuration.MicrosoftGraphClientIdExport) && userConfiguration.ExportObjectType == Core.UserType.O365Group) ||
				(userConfiguration.ExportObjectType == Core.UserType.Office365GroupFromAad || O365GroupHelper.PermissionsToRemove.Any(d => d.IsExport)))
			{
				// The second resolver argument is true here and false in the import pass, matching
				// the isExport flag passed to RemoveFromGroup.
				serviceWriter = graphService.CreateServiceWriter(new ConfigurationResolver(_configuration, true, true, true));
				RemoveFromGroup(serviceWriter, true);
			}
		}

		private void RemoveFromGroup(IGraphServiceWriter serviceWriter, bool isExport)
		{
			// Only entries whose IsExport matches this pass are handled. Each added permission
			// string on an entry is compared against two fixed values.
			foreach (var item in O365GroupHelper.PermissionsToRemove.Where(d => d.IsExport == isExport))
			{
				foreach (var permissionAdded in item.PermissionsAdded)
				{
					if (ff.bpd(318998096).Equals(permissionAdded))
					{
						try
						{
							serviceWriter.RemoveGroupMember(item.ActiveDirectoryUserId, item.GroupId);
						}
						catch (Exception ex)
						{
							// A failed removal is logged with the user and group ids, and the loop
							// goes on, so one failure does not stop the other removals.
							Log.Error(ex, ff.bpd(318998189), item.ActiveDirectoryUserId, item.GroupId);
						}

						// After a member match, the owner comparison is skipped for this
						// permission string.
						continue;
					}


					if (ff.bpd(318998215).Equals(permissionAdded))
					{
						try
						{
							serviceWriter.RemoveGroupOwner(item.ActiveDirectoryUserId, item.GroupId);
						}
						catch (Exception ex)
						{
							Log.Error(ex, ff.bpd(318998228), item.ActiveDirectoryUserId, item.GroupId);
						}
					}
				}
			}
		}
	}
}
