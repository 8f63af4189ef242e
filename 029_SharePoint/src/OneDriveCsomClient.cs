/*
 * Wraps SharePoint CSOM and REST calls used during migration: tenant-level site creation and
 * site-admin changes, personal-site queueing, list field and item operations, sharing-link
 * creation and role-assignment loading. Most public methods open a fresh authenticated
 * ClientContext, queue operations, send them with ExecuteQuery and dispose the context. On any
 * exception they pass it to HandleServerException and call themselves again with retryCount + 1
 * until configurationResolver.RetryCount is reached. After that they throw
 * CreateMigrationException. ApplySharingLinks is different: it logs errors instead of rethrowing,
 * and it posts JSON through the caller's request object.
 */
using MelveVia.Grpc.Common.Extensions;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using static mireza.Migration.SharePoint.Common.EndPoints;
using JetBrains.Annotations;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using File = Microsoft.SharePoint.Client.File;
using SharingLinkKind = mireza.Migration.Core.SharingLinkKind;
using SharingLinkRole = mireza.Migration.Core.SharingLinkRole;
using Microsoft.Online.SharePoint.TenantManagement;
using Newtonsoft.Json.Linq;
using Group = Microsoft.SharePoint.Client.Group;

internal sealed partial class OneDriveCsomClient : SharePointRequestBase, IOneDriveCsom
{
	/// <summary>
	///     NLog logger
	/// </summary>
	private static readonly Logger logger2 = LogManager.GetLogger(nameof(OneDriveCsomClient));

	private int pendingCount;

	private readonly HashSet<Group> siteGroups = new HashSet<Group>();

	/// <summary>
	/// The resolver is handed to the base class; this.configurationResolver then supplies
	/// RetryCount and Configuration to every method here.
	/// </summary>
	public OneDriveCsomClient(IConfigurationResolver configurationResolver)
		: base(configurationResolver)
	{
	}

	/// <summary>
	/// Returns true once the change is sent, and otherwise throws after the last retry. The context
	/// is opened for exectutingAccount rather than for siteUrl, and that account is passed
	/// unchanged to every retry.
	/// </summary>
	public bool AddRemoveAdministrator(string siteUrl, string loginName, bool isAdmin, string exectutingAccount, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		ThrowIf.Argument.IsEmpty(loginName, nameof(loginName));
		ThrowIf.Argument.IsNull(isAdmin, nameof(isAdmin));
		ThrowIf.Argument.IsEmpty(exectutingAccount, nameof(exectutingAccount));
		try
		{
			logger2.Debug($"{(isAdmin ? "Add" : "Remove")} site collection administrator '{loginName}' on '{siteUrl}'...");
			logger2.Debug(exectutingAccount);
			using (var clientContext = this.GetAuthenticatedContext(exectutingAccount))
			{
				var tenant = new Microsoft.Online.SharePoint.TenantAdministration.Tenant(clientContext);
				tenant.SetSiteAdmin(siteUrl, loginName, isAdmin);
				// SetSiteAdmin is only queued on the Tenant object; nothing reaches the server
				// until this ExecuteQuery.
				tenant.Context.ExecuteQuery();
			}
			logger2.Debug($"Performed {(isAdmin ? "add" : "remove")} of site collection administrator '{loginName}' on '{siteUrl}'.");
			return true;
		}
		catch (Exception ex)
		{
			HandleServerException(ex);
			// The retry count works as follows: with RetryCount = 3, calls run with retryCount 0,
			// 1, 2 and 3, and the fourth failure skips this branch and throws, giving four
			// attempts in all. WebExceptions also go through HandleWebException before the next
			// attempt.
			if (retryCount < this.configurationResolver.RetryCount)
			{
				retryCount++;
				if (ex is WebException webException)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				// Retries are recursive, so the caller receives the result of the last successful
				// attempt.
				return AddRemoveAdministrator(siteUrl, loginName, isAdmin, exectutingAccount, retryCount);
			}
			throw CreateMigrationException(ex);
		}
	}
	/// <summary>
	/// Adds a field described by schemaXml to the list listId and to its default content type.
	/// executingAccount is only validated and forwarded to retries; the context comes from siteUrl.
	/// </summary>
	public void CreateListFieldFromXml(string siteUrl, string executingAccount, Guid listId, string schemaXml, bool @override, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		ThrowIf.Argument.IsEmpty(executingAccount, nameof(executingAccount));
		ThrowIf.Argument.IsNull(listId, nameof(listId));
		ThrowIf.Argument.IsEmpty(schemaXml, nameof(schemaXml));
		ThrowIf.Argument.IsNull(@override, nameof(@override));

		try
		{
			using (var clientContext = this.GetAuthenticatedContext(siteUrl))
			{
				var list = clientContext.Web.Lists.GetById(listId);
				// The added field, list.Update and the LoadQuery below are batched and sent
				// together by the single ExecuteQuery.
				list.Fields.AddFieldAsXml(schemaXml, @override, AddFieldOptions.AddToDefaultContentType);
				list.Update();
				var _ = clientContext.LoadQuery(list.Fields.Where(e =>
					e.InternalName == schemaXml || e.Title == schemaXml));
				clientContext.ExecuteQuery();
			}
		}
		catch (Exception ex)
		{
			HandleServerException(ex);
			if (retryCount < this.configurationResolver.RetryCount)
			{
				retryCount++;
				if (ex is WebException webException)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				CreateListFieldFromXml(siteUrl, executingAccount, listId, schemaXml, @override, retryCount);
				return;
			}
			throw CreateMigrationException(ex);
		}
	}

	/// <summary>
	/// logins is not validated and is passed to the server as given. The ProfileLoader call only
	/// queues OneDrive personal-site creation, so the sites may not exist when this returns.
	/// </summary>
	public void CreatePersonalSiteEnqueueBulk(string siteUrl, string[] logins, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		try
		{
			using (var clientContext = this.GetAuthenticatedContext(siteUrl))
			{
				var people = ProfileLoader.GetProfileLoader(clientContext);
				people.CreatePersonalSiteEnqueueBulk(logins);
				people.Context.ExecuteQuery();
			}
		}
		catch (Exception ex)
		{
			HandleServerException(ex);

			if (retryCount < this.configurationResolver.RetryCount)
			{
				retryCount++;

				if (ex is WebException webException)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}

				CreatePersonalSiteEnqueueBulk(siteUrl, logins, retryCount);
				return;
			}
			throw CreateMigrationException(ex);
		}
	}

	/// <summary>
	/// Creates a site collection at tenantUrl through the Tenant API on the context opened for
	/// siteUrl. It then waits for provisioning and makes owner a site collection admin.
	/// </summary>
	public void CreateTeamSite(string siteUrl, string tenantUrl, string title, string owner, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		ThrowIf.Argument.IsEmpty(tenantUrl, nameof(tenantUrl));
		ThrowIf.Argument.IsEmpty(title, nameof(title));
		ThrowIf.Argument.IsEmpty(owner, nameof(owner));
		try
		{
			logger2.Debug($"Creating TeamSite '{tenantUrl}' with title '{title}' and owner '{owner}'...");
			using (var clientContext = this.GetAuthenticatedContext(siteUrl))
			{
				var tenant = new Microsoft.Online.SharePoint.TenantAdministration.Tenant(clientContext);
				// STS#0 is the classic team site template; the same template is used for sub-sites
				// below.
				var siteProps = new SiteCreationProperties
				{
					Url = tenantUrl,
					Title = title,
					Owner = owner,
					Template = "STS#0"
				};
				// On the first attempt CreateSite is always requested. On a retry it is skipped
				// when TeamSiteExists finds the URL, and siteCreation stays null, so no polling
				// happens and the flow goes straight to SetSiteAdmin.
				var siteCreation = retryCount > 0 && TeamSiteExists(clientContext, tenant, tenantUrl) ? null : tenant.CreateSite(siteProps);
				clientContext.Load(tenant);
				if (siteCreation != null)
				{
					clientContext.Load(siteCreation, c => c.IsComplete);
				}
				clientContext.ExecuteQuery();
				// The operation is re-read every 30 seconds. The loop has no count limit and ends
				// when IsComplete turns true or a call throws into the retry handler.
				while (siteCreation != null && !siteCreation.IsComplete)
				{
					Thread.Sleep(30000);
					siteCreation.RefreshLoad();
					clientContext.ExecuteQuery();
				}
				// This runs both after a fresh creation and when a retry found the site already
				// present, so the owner is set as admin in either case.
				tenant.SetSiteAdmin(tenantUrl, owner, true);
				tenant.Context.ExecuteQuery();
			}
			logger2.Debug($"Created TeamSite '{tenantUrl}' with title '{title}' and owner '{owner}'.");
		}
		catch (Exception ex)
		{
			HandleServerException(ex);
			if (retryCount < this.configurationResolver.RetryCount)
			{
				retryCount++;
				if (ex is WebException webException)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				// A retry calls CreateSite again for the same tenantUrl only when that site does
				// not exist yet, so a failure during polling or SetSiteAdmin does not request it
				// a second time.
				CreateTeamSite(siteUrl, tenantUrl, title, owner, retryCount);
				return;
			}
			throw CreateMigrationException(ex);
		}
	}

	/// <summary>
	/// A ServerException from GetSitePropertiesByUrl is read as "site not found". Any other
	/// exception escapes to the caller's retry handler.
	/// </summary>
	private static bool TeamSiteExists(ClientContext clientContext, Microsoft.Online.SharePoint.TenantAdministration.Tenant tenant, string url)
	{
		try
		{
			var siteProperties = tenant.GetSitePropertiesByUrl(url, false);
			clientContext.Load(siteProperties);
			clientContext.ExecuteQuery();
			return true;
		}
		catch (ServerException)
		{
			return false;
		}
	}

	/// <summary>
	/// Creates teamSite.SubSiteUrl as a web that inherits its parent's permissions.
	/// </summary>
	public void CreateSubTeamSite(string siteUrl, ISharePointTeamSiteImport teamSite, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		ThrowIf.Argument.IsNull(teamSite, nameof(teamSite));
		try
		{
			using (var clientContext = this.GetAuthenticatedContext(siteUrl))
			{
				var webCreationInformation = new WebCreationInformation
				{
					Url = teamSite.SubSiteUrl,
					Title = teamSite.Name,
					Description = string.Empty,
					UseSamePermissionsAsParentSite = true,
					WebTemplate = "STS#0"
				};
				// The new web is always added under the site collection's root web, not under the
				// web that siteUrl points to.
				clientContext.Site.RootWeb.Webs.Add(webCreationInformation);
				clientContext.ExecuteQuery();
			}
		}
		catch (Exception ex)
		{
			HandleServerException(ex);
			if (retryCount < this.configurationResolver.RetryCount)
			{
				retryCount++;
				if (ex is WebException webException)
				{
					// A 401 response retries straight away without HandleWebException, but it
					// still uses up one retry.
					if (webException.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.Unauthorized)
					{
						CreateSubTeamSite(siteUrl, teamSite, retryCount);
						return;
					}
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				CreateSubTeamSite(siteUrl, teamSite, retryCount);
				return;
			}
			throw CreateMigrationException(ex);
		}
	}

	/// <summary>
	/// Deletes one list item by its integer id; the queued DeleteObject is sent by the next
	/// ExecuteQuery.
	/// </summary>
	public void DeleteListItem(string siteUrl, Guid listId, int itemId, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		ThrowIf.Argument.IsNull(listId, nameof(listId));
		ThrowIf.Argument.IsNull(itemId, nameof(itemId));
		try
		{
			using (var clientContext = this.GetAuthenticatedContext(siteUrl))
			{
				clientContext.Web.Lists.GetById(listId).GetItemById(itemId).DeleteObject();
				clientContext.ExecuteQuery();
			}
		}
		catch (Exception ex)
		{
			HandleServerException(ex);
			if (retryCount < this.configurationResolver.RetryCount)
			{
				retryCount++;
				if (ex is WebException webException)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				DeleteListItem(siteUrl, listId, itemId, retryCount);
				return;
			}
			throw CreateMigrationException(ex);
		}
	}

	/// <summary>
	/// With a list id, existence is checked on that list. When both fieldId and name are given,
	/// both checks must pass. When the list id is empty, only fieldId is matched against the web's
	/// available fields and name is ignored.
	/// </summary>
	public bool FieldExists(string siteUrl, Guid listId, string name, Guid fieldId, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		try
		{
			using (var clientContext = this.GetAuthenticatedContext(siteUrl))
			{
				var web = clientContext.Web;
				if (listId != Guid.Empty)
				{
					var list = web.Lists.GetById(listId);
					if (fieldId != Guid.Empty && !string.IsNullOrEmpty(name))
					{
						return list.FieldExistsById(fieldId) && list.FieldExistsByName(name);
					}
					if (fieldId != Guid.Empty)
					{
						return list.FieldExistsById(fieldId);
					}
					// Example: listId set, fieldId = Guid.Empty and name = "" gives false without
					// asking the server.
					if (string.IsNullOrEmpty(name))
					{
						return false;
					}
					return list.FieldExistsByName(name);
				}
				// AvailableFields includes fields inherited from parent webs, and the whole
				// collection is loaded and then filtered in memory.
				var webFields = web.AvailableFields;
				clientContext.Load(webFields);
				clientContext.ExecuteQuery();
				return webFields.FirstOrDefault(field => field.Id == fieldId) != null;
			}
		}
		catch (Exception ex)
		{
			HandleServerException(ex);
			if (retryCount < this.configurationResolver.RetryCount)
			{
				retryCount++;
				if (ex is WebException webException)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				return FieldExists(siteUrl, listId, name, fieldId, retryCount);
			}
			throw CreateMigrationException(ex);
		}
	}

	/// <summary>
	/// Creates sharing links on a list item for ACLs marked as sharing-link permissions. Failures
	/// are logged and never rethrown, so the caller continues with the next item.
	/// </summary>
	public void ApplySharingLinks(ApplySharingLinkParameters info)
	{
		ThrowIf.Argument.IsNull(info, nameof(ApplySharingLinkParameters));

		// The method does nothing unless sharing is enabled in the configuration.
		if (this.configurationResolver.Configuration.IsSharePointSharingEnabled() == false)
		{
			return;
		}

		// This subset is used only to decide whether to proceed and to fetch existing links; the
		// loops below walk every entry of info.Acls.
		var sharingLinks = info.Acls.Where(y => y.IsSharingLinkPermission).ToList();

		if (!sharingLinks.HasAny())
		{
			logger2.Trace($"File '{info.DocumentId}' has no groups and no users with sharing link permission. Skipping");
			return;
		}

		logger2.Debug("ApplySharingLinks:: Perform...");

		// The user lists inside info.Acls are changed in place, so the caller's objects show the
		// replaced domains and removed users afterwards.
		foreach (var acl in info.Acls)
		{
			if (acl.SharingLinkUsers != null && acl.SharingLinkUsers.HasAny())
			{
				for (var i = 0; i < acl.SharingLinkUsers.Count; i++)
				{
					var u = acl.SharingLinkUsers[i];
					// ReplaceDomainAddreses takes the address by ref, so a copy is rewritten and
					// then stored back at index i.
					DomainReplacer.ReplaceDomainAddreses(ref u, DomainReplacementType.User, this.configurationResolver.Configuration);
					logger2.Debug("ApplySharingLinks:: Replaced old link user '{0}' with '{1}'.", acl.SharingLinkUsers[i], u);
					acl.SharingLinkUsers[i] = u;
				}

				// The loop walks a ToList copy, because users are removed from the original list
				// during the walk. Users already in info.SiteUsersGroups skip the EnsureUser call.
				foreach (var user in acl.SharingLinkUsers.ToList())
				{
					// Make sure that the user exists
					if (!info.SiteUsersGroups.ContainsKey(user))
					{
						var userId = 0;
						try
						{
							userId = EnsureUser(info.SiteUrl, OneDriveHelper.SharePointOnlineUserId(user), 0);
						}
						catch (Exception ex)
						{
							logger2.Error(ex, "ApplySharingLinks:: Failed to check if Sharing Link user '{0}' exists in SharePoint.", user);
						}
						// A userId of 0 covers both a failed EnsureUser call and one that returned
						// 0; either way the user is dropped from the link's recipients.
						if (userId == 0)
						{
							logger2.Debug("ApplySharingLinks:: Sharing Link user '{0}' does not exist in SharePoint. Skipping", user);
							acl.SharingLinkUsers.Remove(user);
						}
					}
				}
			}
		}

		// existingLinks holds the links already on the item, and ACLs equal to one of them are
		// skipped below.
		GetSharingLinks(info.SiteUrl, info.ListId, info.ListItemId, sharingLinks, out var existingLinks, info.Request);

		logger2.Trace("ApplySharingLinks:: Fetched sharing links for list item {itemId} on list {listId}.", info.ListItemId, info.ListId);

		try
		{
			var shareLinkUrl = SharingLink.ShareLink(info.SiteUrl, info.ListId, info.ListItemId);

			foreach (var acl in info.Acls)
			{
				try
				{
					// Each ACL runs inside its own try, so one failing ACL does not stop the rest.
					if (existingLinks.Any(x => x.Equals(acl)))
					{
						logger2.Debug("ApplySharingLinks:: Sharing Link permission '{permissionId}' exists on '{role}'. Skipping", acl.PermissionId, acl.Role, acl.Scope);

						continue;
					}

					// Only link kinds other than Uninitialized and Direct produce a request; the
					// kind is derived from the ACL's scope, role and user.
					var linkKind = OneDriveHelper.ResolveLinkKind(acl.Scope, acl.Role, acl.User);
					if (linkKind is SharingLinkKind.Uninitialized or SharingLinkKind.Direct)
					{
						logger2.Debug("ApplySharingLinks:: Ignoring Acl | linkKind unknown or direct");
						continue;
					}
					// See https://learn.microsoft.com/en-au/sharepoint/dev/sp-add-ins/create-sharing-links-using-rest#create-an-anonymous-access-link
					var userEmail = acl.SharingLinkUsers;
					var isValidUserEmails = true;
					if (userEmail == null || !userEmail.HasAny())
					{
						isValidUserEmails = false;
						logger2.Debug(
							$"ApplySharingLinks skipping invalid user emails. PermissionId:'{acl.PermissionId}',Role:'{acl.Role}',Scope:'{acl.Scope}'");
					}
					// linkRole stays View unless the role definition resolves to FullControl, in
					// which case the link is created as Edit.
					var role = OneDriveAclHelper.GetRoleDef(acl.Role);
					var linkRole = SharingLinkRole.View;
					if (role == RoleDefId.FullControl || role == RoleDefId.FullControl)
					{
						linkRole = SharingLinkRole.Edit;
					}
					// Anonymous access is requested only for AnonymousEdit and AnonymousView, and
					// RestrictShareMembership only for Flexible.
					var shareAnonymousFlag = linkKind == SharingLinkKind.AnonymousEdit ||
					                         linkKind == SharingLinkKind.AnonymousView;
					try
					{
						var request = new ShareLinkRequests.ShareRequestEnvelope()
						{
							Request = new ShareLinkRequests.ShareRequest()
							{
								CreateLink = true,
								Settings = new ShareLinkRequests.ShareLinkSettings()
								{
									AllowAnonymousAccess = shareAnonymousFlag,
									Role = (int)linkRole,
									Expiration = acl.ExpiryDate,
									LinkKind = (int)linkKind,
									Password = string.Empty,
									RestrictShareMembership = linkKind ==
									                          SharingLinkKind.Flexible,
									UpdatePassword = false
								}
							}
						};
						if (isValidUserEmails)
						{
							// PeoplePickerInput is set only when users remain after the checks
							// above; a link with no remaining users is still created without
							// recipients.
							request.Request.PeoplePickerInput = ResolvePeoplePickerValueForEmail(info.SiteUrl, userEmail, 0);
						}
						// Properties left null are omitted from the JSON body instead of being
						// sent as null.
						var jsonSettings = new JsonSerializerSettings
						{
							NullValueHandling = NullValueHandling.Ignore
						};
						var json = JsonConvert.SerializeObject(request, Formatting.None, jsonSettings);
						// The response is only traced; its content does not affect the loop.
						var resultString = info.Request.PostRequest(shareLinkUrl, json, 2);

						logger2.Trace("ApplySharingLinks:Assign new sharing link result {result}...", resultString);
					}
					catch (Exception exception)
					{
						// A failed POST is logged with the link kind, and processing moves on to
						// the next ACL.
						logger2.Error(exception, "ApplySharingLinks:Assign SharingLink error Kind {Kind}", linkKind);
					}
				}
				catch (Exception ex)
				{
					logger2.Error(ex, "ApplySharingLinks:Assign sharing link error.");
				}
			}
		}
		catch (WebException webException)
		{
			// WebException.Dump gives the detail that goes into the debug log; no retry follows.
			var msg = webException.Dump();
			logger2.Debug($"Assign sharing link permission {webException.Status} {msg}");
		}
		catch (Exception exception)
		{
			logger2.Error(exception, "Error distributing file sharing link parentPermission");
		}
	}

	/// <summary>
	/// Reads the unique-permissions flag from the folder's list item for non-file objects and from
	/// the file's list item for files. Those client objects and the flag must already be loaded
	/// before this is called.
	/// </summary>
	private bool HasUniqueItemRoleAssignments([NotNull] ListItem source)
	{
		return source.FileSystemObjectType != FileSystemObjectType.File ? 
			source.Folder.ListItemAllFields.HasUniqueRoleAssignments : 
			source.File.ListItemAllFields.HasUniqueRoleAssignments;
	}

	/// <summary>
	/// Loads raw role assignments through LoadRoleAssignments and converts them with
	/// OneDriveHelper.RoleAssignments; retryCount and spPermissionId are passed through unchanged.
	/// </summary>
	public List<SharePointRoleAssignment> GetItemRoleAssignments(string siteUrl, Guid listId, Guid itemId, int retryCount, int? spPermissionId)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		ThrowIf.Argument.IsNull(listId, nameof(listId));
		ThrowIf.Argument.IsNull(itemId, nameof(itemId));
		var items = LoadRoleAssignments(siteUrl, listId, itemId, retryCount, spPermissionId);
		return OneDriveHelper.RoleAssignments(items);
	}

	/// <summary>
	/// This method has no catch of its own, so an exception from GetAuthenticatedContext or the
	/// helper reaches the caller directly. The context is disposed as soon as the list is returned.
	/// </summary>
	public List<RoleAssignment> LoadRoleAssignments(string siteUrl, Guid listId, Guid itemId, int retryCount, int? spPermissionId)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		ThrowIf.Argument.IsNull(listId, nameof(listId));
		ThrowIf.Argument.IsNull(itemId, nameof(itemId));
		using (var clientContext = this.GetAuthenticatedContext(siteUrl))
		{
			var list = clientContext.Web.Lists.GetById(listId);
			return GetRoleAssignmentsWithRetry(clientContext, list, itemId, retryCount, spPermissionId);
		}
	}

	/// <summary>
	/// This variant uses a context the caller already owns; disposing it stays the caller's
	/// responsibility.
	/// </summary>
	private List<RoleAssignment> LoadRoleAssignmentsFromContext(ClientContext clientContext, Guid listId, Guid itemId, int retryCount, int? spPermissionId)
	{
		var list = clientContext.Web.Lists.GetById(listId);
		return GetRoleAssignmentsWithRetry(clientContext, list, itemId, retryCount, spPermissionId);
	}
}
