/*
 * Turns source ACL entries into SharePoint role assignments for migrated documents and applies
 * them at the destination. ResolvePermissions converts a document's ACL list into per-principal
 * role sets. It then subtracts what the parent folder already grants, using a SQLite-backed map
 * from path to ACLs that persists across calls, and can compare the result with the destination's
 * current ACLs to find entries to remove. PatchPermission takes that result, resets inheritance
 * when removals were found, and shares the item once per role through CSOM. Parents must be
 * resolved before their children, because a child only inherits what is already stored under its
 * parent path.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using static mireza.Migration.SharePoint.Common.OneDriveAclHelper;

namespace mireza.Migration.SharePoint.Common
{
  /// <summary>
  /// One instance serves one user. The user id scopes the persistent ACL store and is excluded from
  /// sharing recipients.
  /// </summary>
  public class SharePointPermissionManager : ISharePointPermissionManager
  {
    private readonly IConfigurationResolver m_configurationResolver = null;
    /// <summary>
    /// Maps a slash-trimmed path to the ACL entries its children inherit. The empty key holds the
    /// library root's entries. It is emptied on construction and by Clear.
    /// </summary>
    private readonly SqliteBackedDictionary<List<SharePointAclItem>> m_documentAclParents = null;
    private readonly IOneDriveConfig m_oneDriveConfig = null;
    private readonly IOneDriveCsom m_oneDriveCsom = null;
    private readonly IOneDriveRest m_oneDriveRest = null;
    private readonly ILogger m_logger = LogManager.GetLogger(nameof(SharePointPermissionManager));
    private readonly ISharePointUserGroupManager m_sharePointUserGroupManager = null;
    private readonly string m_userId = null;

    /// <summary>
    /// Root library ACLs, built from listAclItems on the first ResolvePermissions call and reused
    /// for every later document. Clear does not reset it.
    /// </summary>
    private List<SharePointAclItem> m_rootAclItems = null;

    public SharePointPermissionManager(IConfigurationResolver configurationResolver, IOneDriveConfig oneDriveConfig,
      IOneDriveCsom oneDriveCsom, ISharePointUserGroupManager sharePointUserGroupManager, IOneDriveRest oneDriveRest,
      string userId)
    {
      ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
      ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
      ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
      ThrowIf.Argument.IsNull(sharePointUserGroupManager, nameof(sharePointUserGroupManager));
      ThrowIf.Argument.IsNull(oneDriveRest, nameof(oneDriveRest));
      ThrowIf.Argument.IsEmpty(userId, nameof(userId));
      m_oneDriveConfig = oneDriveConfig;
      m_configurationResolver = configurationResolver;
      m_oneDriveCsom = oneDriveCsom;
      m_userId = userId;
      m_sharePointUserGroupManager = sharePointUserGroupManager;
      m_oneDriveRest = oneDriveRest;
      // The store is scoped by user id and class name. The Clear right after creation empties any
      // path entries already held for this user.
      m_documentAclParents = new SqliteBackedDictionary<List<SharePointAclItem>>(m_configurationResolver.Configuration,
        m_userId, nameof(SharePointPermissionManager), true)
      { CacheSize = 0 };
      m_documentAclParents.Clear();
      // The check only logs. No member of this class reads the setting again.
      if (!m_configurationResolver.Configuration.IsSharePointSharingEnabled())
      {
        m_logger.Debug("Skipping Sharing applying as sharing links usage is not enabled. -UseSharingLinks must be passed to enable.");
      }
    }

    public void ApplySharingLinkParameters(List<AclItem> aclList, Guid listItemId, Guid documentListUniqueId, string documentId)
    {
      try
      {
        // Sharing links need the destination list item, so an empty id means no CSOM call is made.
        if (listItemId == Guid.Empty)
        {
          m_logger.Debug("ListItemId empty we are skipping permission handling for file: {0}", documentId);
          return;
        }
        var parameters = new Core.OneDriveSharePoint.ApplySharingLinkParameters
        {
          SiteUrl = m_oneDriveConfig.AuthenticateUrl,
          UserId = m_userId,
          Request = m_oneDriveRest,
          DocumentId = documentId,
          Acls = aclList,
          ListId = documentListUniqueId,
          ListItemId = listItemId,
          SiteUsersGroups = m_sharePointUserGroupManager.UsersGroups
        };
        // Failures are logged below and not rethrown, so the caller goes on with its next item.
        m_oneDriveCsom.ApplySharingLinks(parameters);
      }
      catch (Exception exc)
      {
        m_logger.Error(exc, LoggingConstants.CommonException, "ApplySharingLinkParameters", exc.Message);
      }
    }

    public void Clear()
    {
      m_documentAclParents?.Clear();
    }

    public void PatchPermission(SharedWithDetail sharedWithDetail, InternalDocument document, string path)
    {
      DocumentACLPatch(sharedWithDetail, document, path);
    }

    public SharedWithDetail ResolvePermissions(InternalDocument document, Guid documentListUniqueId, string path,
      bool checkDestinationPermissions, bool isPeoplePickerRequired, List<AclItem> listAclItems)
    {
      return ResolvePermissionsInternal(document, documentListUniqueId, path, checkDestinationPermissions, isPeoplePickerRequired,
        listAclItems);
    }

    /// <summary>
    /// Filter for CreateAclItemList. Ordinary permissions always pass. Sharing-link permissions
    /// pass only when their scope is the special-groups, organization, view or edit value.
    /// </summary>
    private static bool CheckPermission(AclItem item)
    {
      return !item.IsSharingLinkPermission
             || AclItemConstants.SpecialGroupsField.Equals(item.Scope)
             || OneDriveV1AclConstants.RoleSharingLinkOrganizationField.Equals(item.Scope)
             || SharingLinksConstants.View.Equals(item.Scope)
             || SharingLinksConstants.Edit.Equals(item.Scope);
    }

    /// <summary>
    /// Compares the resolved ACLs with what the destination item currently has. It adds missing
    /// parent entries, fills AclItemsRemove with destination entries that are no longer wanted, and
    /// copies DestinationHasUniquePermissions. Nothing happens when the destination item cannot be
    /// found.
    /// </summary>
    private void CheckRootAclDiff(InternalDocument document, SharedWithDetail sharedWithDetailCurrent, Guid documentListUniqueId)
    {
      try
      {
        ThrowIf.Argument.IsNull(document, nameof(document));
        ThrowIf.Argument.IsNull(sharedWithDetailCurrent, nameof(sharedWithDetailCurrent));
        var diffAclItems = new List<SharePointAclItem>();
        if (InternalSharePointItemImportHelper.TryGetFolderFileByOriginalLocationOrDocumentId(m_configurationResolver.Configuration, m_userId,
          documentListUniqueId, document, out var docItem))
        {
          var listItemId = docItem.ListItemId;
          var currentAcl = m_oneDriveCsom.GetCurrentAcls(m_oneDriveConfig.AuthenticateUrl, documentListUniqueId,
            listItemId, document.IsFolder);
          // Parent ACLs that the destination item does not carry are added to AclItems so they get
          // granted explicitly.
          var diffAclItemsParent = sharedWithDetailCurrent.AclItemsParent
            .Except(currentAcl.AclItems, new SharePointAclItem.Comparer()).ToList();
          if (diffAclItemsParent.IsAny())
          {
            sharedWithDetailCurrent.AclItems.AddRange(diffAclItemsParent);
            m_logger.Trace("InternalDocument: {0} Path Property: {1}", document.Id,
              diffAclItemsParent.Select(a => $"{a.PrincipalLogin} : {string.Join("AND", a.RoleDef.Select(r => r))}"));
          }

          // The admin account's own destination entry is dropped (first match only) so it is never
          // scheduled for removal.
          var adminAclIndex = currentAcl.AclItems.FindIndex(a => a.PrincipalLogin.Equals($"{ClaimsBuilder.ClaimCsomLiteral}{m_configurationResolver.AdminUserName}", StringComparison.OrdinalIgnoreCase));
          if (adminAclIndex >= 0)
          {
            currentAcl.AclItems.RemoveAt(adminAclIndex);
          }
          // Anything on the destination that is neither wanted on the item nor inherited from the
          // parent becomes a removal candidate.
          if (currentAcl.AclItems.Where(a => !sharedWithDetailCurrent.AclItems.Contains(a, new SharePointAclItem.Comparer())).Any())
          {
            // detected removal on destination
            diffAclItems = currentAcl.AclItems.Except(sharedWithDetailCurrent.AclItems, new SharePointAclItem.Comparer())
              .ToList()
              .Except(sharedWithDetailCurrent.AclItemsParent, new SharePointAclItem.Comparer())
              .ToList();
          }
          sharedWithDetailCurrent.DestinationHasUniquePermissions = currentAcl.DestinationHasUniquePermissions;
          sharedWithDetailCurrent.AclItemsRemove = diffAclItems;
          // Remove duplicates
          if (!sharedWithDetailCurrent.AclItemsRemove.IsAny())
          {
            // With no removals, entries already on the destination are dropped from AclItems so
            // they are not shared again. This uses the item's own Equals rather than the comparer,
            // and removes one match per destination entry.
            foreach (var acl in currentAcl.AclItems)
            {
              var index = sharedWithDetailCurrent.AclItems.FindIndex(a => a.Equals(acl));
              if (index != -1)
              {
                m_logger.Trace("DocumentId: {0} Removed duplicate ACL {1} Index: {2}", document.Id, acl,
                  index);
                sharedWithDetailCurrent.AclItems.RemoveAt(index);
              }
            }
          }

          m_logger.Debug("AclItemsRemove: {0}", string.Join(";", sharedWithDetailCurrent.AclItemsRemove
            .Select(a => $"{a.PrincipalLogin} : {string.Join("AND", a.RoleDef.Select(r => r))}")));
        }
      }
      catch (Exception exc)
      {
        // Failures only warn, and the detail keeps whatever fields were set before the error.
        m_logger.Warn(exc, LoggingConstants.CommonException, "CheckRootAclDiff", exc.Message);
      }
    }

    /// <summary>
    /// Resolves each accepted source entry to a site user or group and collects its supported
    /// roles, merging entries per principal. Unresolvable users, unsupported roles and the
    /// configured user's own email are skipped.
    /// </summary>
    private List<SharePointAclItem> CreateAclItemList(List<AclItem> aclList, string documentId, bool isPeoplePickerRequired)
    {
      // Keyed case-insensitively by the resolved user's internal id, so several source entries for
      // one principal merge into one item.
      var sharePointAclItems = new Dictionary<string, SharePointAclItem>(StringComparer.OrdinalIgnoreCase);
      foreach (var item in aclList.Where(CheckPermission))
      {
        try
        {
          m_logger.Trace("Processing Input Acl: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(item));
          if (!m_sharePointUserGroupManager.TryGetAddUserGroup(item.User, item.Scope, out var user, isPeoplePickerRequired))
          {
            m_logger.Trace("AddUserGroup failed (source user not a O365/site owner?) User: {0} Scope: {1} DocumentId: {2}", item.User, item.Scope, documentId);
            continue;
          }
          // A role string holding two role names separated by RoleRolesSeparator gives two passes.
          // Empty segments are dropped.
          var roleDefinitions = item.Role.Split(new[] { AclItemConstants.RoleRolesSeparator }, StringSplitOptions.RemoveEmptyEntries);
          foreach (var roleDef in roleDefinitions)
          {
            var roleDefId = GetRoleDef(roleDef);
            if (roleDefId == RoleDefId.NotFound)
            {
              m_logger.Warn("Unsupported role: {0} DocumentId: {1}", roleDef, documentId);
              continue;
            }

            // For Exchange WS exports, a role name that parses as a RoleDefId name overrides the
            // GetRoleDef mapping. The parsed value can itself be NotFound, which the check below
            // catches.
            if (m_configurationResolver.Configuration.IsExchangeWsExport() && Enum.TryParse(roleDef, out RoleDefId r))
            {
              roleDefId = r;
            }
            if (m_oneDriveConfig.UserEmail.Equals(user.Email, StringComparison.OrdinalIgnoreCase))
            {
              m_logger.Debug("Skipping self assignment for DocumentId: {0} Mec UserEmail: {1} User: {2} Scope: {3} Role: {4}",
                documentId, m_oneDriveConfig.UserEmail, user.Email, item.Scope, roleDefId);
              continue;
            }

            if (roleDefId == RoleDefId.NotFound)
            {
              m_logger.Debug("Invalid assignment skipped user: {0} Role: {1} DocumentId: {2}", user, roleDefId, documentId);
              continue;
            }

            // The first role creates the entry with the scope and user of that source item, and
            // later roles for the same principal are appended once each. Example: Read from one
            // entry, then Edit and Read from another, give one item with RoleDef [Read, Edit].
            if (!sharePointAclItems.ContainsKey(user.InternalId))
            {
              sharePointAclItems.Add(user.InternalId, new SharePointAclItem
              {
                RoleDef = new List<RoleDefId> { roleDefId },
                PrincipalLogin = user.Login,
                Scope = item.Scope,
                UserGroupDetailed = user
              });
            }
            else if (!sharePointAclItems[user.InternalId].RoleDef.Contains(roleDefId))
            {
              sharePointAclItems[user.InternalId].RoleDef.Add(roleDefId);
            }
            m_logger.Debug("User added: {0} RoleDef: {1} DocumentId: {2}", user, roleDefId, documentId);
          }
        }
        catch (Exception exc)
        {
          // An exception skips only the rest of this source entry; roles already added for it
          // stay.
          m_logger.Warn(exc, "CreateAclItemList failed: {0}", exc.Message);
        }
      }

      return sharePointAclItems.Values.ToList();
    }

    /// <summary>
    /// Applies a resolved SharedWithDetail to the destination path. Removals are handled by
    /// resetting role inheritance rather than one by one, and the remaining AclItems are then
    /// shared.
    /// </summary>
    private void DocumentACLPatch(SharedWithDetail currentSharedWithDetails, InternalDocument document, string path)
    {
      try
      {
        if (currentSharedWithDetails == null || string.IsNullOrEmpty(path))
        {
          return;
        }
        path = path.Trim('/');
        if (currentSharedWithDetails.AclItemsRemove.IsAny())
        {
          m_oneDriveCsom.ResetRoleInheritance(m_oneDriveConfig.AuthenticateUrl, $"{m_oneDriveConfig.ServerRelativeUrl}/{path}", document.IsFolder);
        }
        if (!currentSharedWithDetails.AclItems.IsAny())
        {
          return;
        }
        var permissions = new List<Tuple<string, string>>();
        foreach (var item in currentSharedWithDetails.AclItems)
        {
          foreach (var roleDefinition in item.RoleDef)
          {
            permissions.Add(new Tuple<string, string>(item.PrincipalLogin, $"{(int)roleDefinition}"));
          }
        }
        // Grouping by numeric role id lets one ShareObject call grant a role to every principal
        // holding it. Example: two logins with the same role and one with another role give two
        // calls.
        var aclGroups = permissions.GroupBy(a => a.Item2).Select(a => new { Group = a.Key, Permissions = a.ToList() });
        foreach (var aclGroup in aclGroups)
        {
          var peoplePickerList = new List<PeoplePicker>();
          foreach (var item in aclGroup.Permissions)
          {
            m_logger.Trace("Processing PrincipalLogin: {0}", item.Item1);
            if (m_sharePointUserGroupManager.TryGetPeoplePickerByLogin(item.Item1, out var peoplePicker))
            {
              peoplePickerList.Add(peoplePicker);
              m_logger.Trace("PrincipalLogin mapped: {0}", item.Item1);
            }
            else
            {
              m_logger.Trace("Could not map PrincipalLogin: {0}", item.Item1);
            }
          }

          // The current user is removed from the recipients (first match only), and a group left
          // empty is skipped.
          var currentUserClaim = peoplePickerList.FindIndex(CurrentUserPredicate);
          if (currentUserClaim != -1)
          {
            peoplePickerList.RemoveAt(currentUserClaim);
          }
          if (peoplePickerList.Count == 0)
          {
            m_logger.Trace("Skipped since permissions empty");
            continue;
          }

          var peoplePickerListJson = Newtonsoft.Json.JsonConvert.SerializeObject(peoplePickerList);
          var pathDecoded = SharePointPathHelper.GetShareObjectPath(m_oneDriveConfig, path);
          if (string.IsNullOrEmpty(pathDecoded))
          {
            // The throw lands in the outer catch, so role groups not yet shared for this item are
            // abandoned.
            throw new SharePointImporterException($"Invalid path generated for sharing file preventing request: {path}");
          }
          m_logger.Trace("DocumentId: {0} Sharing: {1} Location: {2} Role: {3}", document.Id,
            peoplePickerListJson, pathDecoded, aclGroup.Group);

          // The role id string is passed as the group argument.
          var result = m_oneDriveCsom.ShareObject(m_oneDriveConfig.AuthenticateUrl, aclGroup.Group, peoplePickerListJson, pathDecoded);
          m_logger.Trace("DocumentId: {0} ACL Patch Result StatusCode: {1} Error: {2}", document.Id, result?.StatusCode, result?.ErrorMessage);
        }
      }
      catch (Exception exc)
      {
        m_logger.Error(exc, "{0} failed for DocumentId: {1} FileName: {2} Error: {3}", "DocumentACLPatch", document.Id, document.FileName, exc.Message);
      }
    }

    /// <summary>
    /// Builds the SharedWithDetail for one document. It keeps only the ACL entries not already
    /// granted by the parent path, records what this path passes on to its children, and sets
    /// IsInherited. It returns null on null input, on a failed lookup of a stored parent, or on any
    /// exception.
    /// </summary>
    private SharedWithDetail ResolvePermissionsInternal(InternalDocument document, Guid documentListUniqueId, string path,
      bool checkDestinationPermissions, bool isPeoplePickerRequired, List<AclItem> listAclItems)
    {
      string parentPath = null;
      try
      {
        if (document == null || path == null)
        {
          return null;
        }
        path = path.Trim('/');
        var sharedWithDetails = new SharedWithDetail();
        if (!document.IsFolder)
        {
          // The match is searched anywhere in the path, but the cut always removes the first
          // ServerRelativeUrl.Length characters. Example: "sites/a" and path "sites/a/Docs/f.txt"
          // give "/Docs/f.txt".
          if (!string.IsNullOrEmpty(m_oneDriveConfig?.ServerRelativeUrl)
            && path.LastIndexOf(m_oneDriveConfig.ServerRelativeUrl.Trim('/'), StringComparison.OrdinalIgnoreCase) != -1)
          {
            path = path.Substring(m_oneDriveConfig.ServerRelativeUrl.Length);
          }
        }
        var sharePointAclItems = CreateAclItemList(document.AclList, document.Id, isPeoplePickerRequired);
        var aclParents = new List<SharePointAclItem>();
        if (m_rootAclItems == null)
        {
          // has to be assigned from configuration Root
          m_rootAclItems = CreateAclItemList(listAclItems, document.Id, isPeoplePickerRequired);
        }
        if (document.StreamType != DocumentLocationType.LocalList)
        {
          PathHelper.GetParentPathTrimmed(path, out parentPath);
          var isRootPath = string.IsNullOrEmpty(parentPath);
          // A document directly under the library root has an empty parent path. The first such
          // document seeds the empty key with the root ACLs.
          if (isRootPath && !m_documentAclParents.ContainsKey(parentPath))
          {
            m_documentAclParents.Add(parentPath, m_rootAclItems);
          }
          // If the parent path is not stored yet, the document keeps its full ACL list and gets no
          // parent ACLs.
          if (m_documentAclParents.ContainsKey(parentPath))
          {
            // copy the parent aclItems
            var success = m_documentAclParents.TryGetValue(parentPath, out aclParents);
            if (!success)
            {
              m_logger.Debug("DocumentId: {0} {1} Not Found {2} sharePointAclItems equal parentItems hence skipping", "AclItemResolve", parentPath);
              return null;
            }
            var sharePointAclItemsEquals = aclParents.IsAny();
            // Below the root, only entries that do not match a parent entry under
            // SharePointAclItem.Comparer are kept. At the root the diff is empty, so the full list
            // stays.
            var sharePointAclItemsDiff = sharePointAclItemsEquals && !isRootPath
              ? sharePointAclItems.Except(aclParents, new SharePointAclItem.Comparer()).ToList()
              : new List<SharePointAclItem> { };
            if (sharePointAclItems.Count > 0
                && sharePointAclItemsDiff.IsAny())
            {
              sharePointAclItems = sharePointAclItemsDiff;
              // For folders, the new entries join the parent list that is stored under this
              // folder's path below, so its children inherit them.
              if (document.IsFolder && !isRootPath)
              {
                aclParents.AddRange(sharePointAclItemsDiff);
              }
            }
            else if (sharePointAclItemsEquals && !isRootPath)
            {
              // Every entry matched the parent, so nothing explicit remains and the item counts as
              // inherited.
              sharePointAclItems = new List<SharePointAclItem>();
            }
          }
          sharedWithDetails.AclItems = new List<SharePointAclItem>(sharePointAclItems);
          sharedWithDetails.AclItemsParent = aclParents;
          // Each path is stored once. Its list is the item's own entries plus the parent entries,
          // where a parent entry whose principal got different roles is replaced by the new entry.
          if (!string.IsNullOrEmpty(path) && !m_documentAclParents.ContainsKey(path))
          {
            var aclItemsCombined = new List<SharePointAclItem>(sharedWithDetails.AclItems);
            RemoveUpdatedAcls(sharedWithDetails, aclItemsCombined, aclParents);
            sharedWithDetails.AclItemsParent = aclParents;
            aclItemsCombined.AddRange(sharedWithDetails.AclItemsParent);
            m_documentAclParents.Add(path, aclItemsCombined.Distinct().ToList());
          }
          if (isRootPath)
          {
            // At the root, inheritance means the item carries exactly the root library's entries:
            // same count, and all contained by default equality.
            sharedWithDetails.IsInherited = m_rootAclItems.Count == sharedWithDetails.AclItems.Count && m_rootAclItems.All(sharedWithDetails.AclItems.Contains);
          }
          else
          {
            sharedWithDetails.IsInherited = !sharedWithDetails.AclItems.IsAny();
          }
          sharedWithDetails.IsParentDocumentLibrrary = isRootPath;
        }
        else
        {
          // LocalList items skip parent tracking, so they keep all entries and IsInherited stays
          // at its default.
          sharedWithDetails.AclItems = new List<SharePointAclItem>(sharePointAclItems);
        }

        if (checkDestinationPermissions)
        {
          CheckRootAclDiff(document, sharedWithDetails, documentListUniqueId);
        }
        m_logger.Trace("{0}: Document: {1} Path: {2} IsInherited: {3} AclItems: {4}", "AclItemResolve", document.Id, path, sharedWithDetails.IsInherited, sharedWithDetails);
        return sharedWithDetails;
      }
      catch (Exception exc)
      {
        m_logger.Error(exc, "{0} failed for Document: {1} FileName: {2} Error: {3}", "AclItemResolve", document.Id, document.FileName, exc.Message);
      }
      return null;
    }

    /// <summary>
    /// For each parent entry whose principal (login, case-insensitive) appears in currentAcls with
    /// a different role sequence, it swaps the parent entry for the new one at the end of
    /// currentParentAcls. Example: parent [alice:Read] and current [alice:Edit] leave [alice:Edit].
    /// The comparison is order-sensitive, so [Read, Edit] differs from [Edit, Read].
    /// </summary>
    private static void RemoveUpdatedAcls(SharedWithDetail sharedWithDetails, List<SharePointAclItem> currentAcls, List<SharePointAclItem> currentParentAcls)
    {
      // Iterates a snapshot because the caller passes AclItemsParent itself as currentParentAcls,
      // and that list is modified inside the loop.
      foreach (var parentAcl in sharedWithDetails.AclItemsParent.ToList())
      {
        var newAcl = currentAcls.FirstOrDefault(a => a.PrincipalLogin?.Equals(parentAcl?.PrincipalLogin, StringComparison.OrdinalIgnoreCase) ?? false);
        if ((newAcl != null) && !newAcl.RoleDef.SequenceEqual(parentAcl.RoleDef))
        {
          currentParentAcls.Remove(parentAcl);
          currentParentAcls.Add(newAcl);
        }
      }
    }

    /// <summary>
    /// Matches a people-picker key against the user id after stripping the CSOM claim prefix,
    /// ignoring case.
    /// </summary>
    private bool CurrentUserPredicate(PeoplePicker pp)
    {
      return pp.Key.Replace(ClaimsBuilder.ClaimCsomLiteral, string.Empty).Equals(m_userId, StringComparison.OrdinalIgnoreCase);
    }
  }
}
