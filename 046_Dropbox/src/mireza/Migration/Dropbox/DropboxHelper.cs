/*
 * Static helpers for the Dropbox migration: building paths and links, mapping role strings to and
 * from sharing access levels, building and reading the ZenroVoMetadata property template and
 * groups, sorting source and destination ACLs into add, update and remove lists, trace logging,
 * email completion and classifying Dropbox API exceptions. The only state the methods share is the
 * logger. The template field names, the keys BuildDocumentProperty writes and the names
 * GetMetadataFields matches are the same three strings and must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using Dropbox.Api;
using Dropbox.Api.FileProperties;
using Dropbox.Api.Sharing;
using Newtonsoft.Json;
using Polly.Retry;
using NLog;
using Dropbox.Api.Async;
using Dropbox.Api.Files;

namespace mireza.Migration.Dropbox
{
  public class DropboxHelper
  {
    private static readonly Logger Log = LogManager.GetLogger(nameof(DropboxHelper));

    /// <summary>
    /// Joins the prefix, the parent of path and fileName with no separator, so path "/docs/a.txt"
    /// and fileName "/b.txt" give "dropbox:/docs/b.txt".
    /// </summary>
    public static string BuildFileLink(string path, string fileName) =>
      string.Format("{0}{1}{2}", "dropbox:", GetParent(path), fileName);

    /// <summary>
    /// Returns the text before the last slash, or "/" otherwise: "/docs/a.txt" gives "/docs",
    /// "/a.txt" gives "/" because the substring is empty, and "a.txt", null or empty input also
    /// give "/".
    /// </summary>
    public static string GetParent(string pathDisplay)
    {
      if (string.IsNullOrEmpty(pathDisplay))
        return "/";

      var lastIndexOf = pathDisplay.LastIndexOf('/');
      if (lastIndexOf > -1)
      {
        var result = pathDisplay.Substring(0, lastIndexOf);
        return string.IsNullOrEmpty(result) ? "/" : result;
      }

      return "/";
    }
    #region permissions

    /// <summary>
    /// Matching is case-sensitive: "comment" gives Viewer and "read" gives Editor, while "owner",
    /// unknown roles and null or empty input log a debug message and return null, so a null result
    /// means the role is not applied.
    /// </summary>
    public static AccessLevel GetAccessLevel(string role)
    {
      if (string.IsNullOrEmpty(role))
      {
        Log.Debug("Role may not be null");
        return null;
      }

      switch (role)
      {
        case "comment":
          return AccessLevel.Viewer.Instance;

        case "read":
          return AccessLevel.Editor.Instance;

        case "owner":
          Log.Debug("Cannot change the role: 'owner'. Ignoring this Permission");
          return null;

        default:
          Log.Debug("Unknwon permission role: {0}", role);
          return null;
      }
    }

    /// <summary>
    /// Reverse mapping: Editor gives "read", Viewer and ViewerNoComment both give "comment", Owner
    /// gives "owner", and Other or an unmatched level gives null; accessLevel must not be null.
    /// </summary>
    public static string GetScopeFromAccessLevel(AccessLevel accessLevel)
    {
      if (accessLevel.IsEditor)
        return "read";
      if (accessLevel.IsOther)
        return null;
      if (accessLevel.IsOwner)
        return "owner";
      if (accessLevel.IsViewer)
        return "comment";
      if (accessLevel.IsViewerNoComment)
        return "comment";
      return null;
    }
    #endregion

    /// <summary>
    /// The three string fields here carry the same names that BuildDocumentProperty writes and
    /// GetMetadataFields reads.
    /// </summary>
    public static AddTemplateArg BuildZenroVoDropboxTemplate()
    {
      var propertyTypes = new PropertyType();
      var listFields = new List<PropertyFieldTemplate>
      {
        new PropertyFieldTemplate("OriginalUrl", "OriginalUrl", PropertyType.String.Instance),
        new PropertyFieldTemplate("ZenroVoHash", "ZenroVoHash", PropertyType.String.Instance),
        new PropertyFieldTemplate("ZenroVoVersion", "ZenroVoVersion", PropertyType.String.Instance)
      };
      var addTemplateArg = new AddTemplateArg("ZenroVoMetadata", "ZenroVoMetadata", listFields);

      return addTemplateArg;
    }

    public static PropertyGroup BuildDocumentProperty(InternalDocument internalDocument, string templateId)
    {
      ThrowIf.Argument.IsEmpty(templateId, nameof(templateId));
      ThrowIf.Argument.IsNull(internalDocument, nameof(internalDocument));
      var dict = new Dictionary<string, string>
      {
        { "OriginalUrl", internalDocument.OriginalLocation },
        { "ZenroVoHash", internalDocument.Hash },
        { "ZenroVoVersion", VersionHelper.GetAppVersionString() }
      };
      return BuildPropertyGroup(dict, templateId);
    }

    /// <summary>
    /// Adds one field per dictionary entry in enumeration order; an empty dictionary gives a group
    /// with no fields.
    /// </summary>
    public static PropertyGroup BuildPropertyGroup(Dictionary<string, string> properties, string templateId)
    {
      var fields = new List<PropertyField>();
      foreach (var prop in properties)
      {
        fields.Add(new PropertyField(prop.Key, prop.Value));
      }

      return new PropertyGroup(templateId, fields);
    }

    public static InternalDropboxItem GetZenroVoMetadata(Configuration configuration, string userId, IList<PropertyGroup> propertyGroup, string templateId)
    {
      // templateId is only checked to be non-empty and every group is scanned whatever its
      // template; GetMetadataFields overwrites on each match, so a value in a later group replaces
      // an earlier one, and fields never found stay null.
      ThrowIf.Argument.IsEmpty(templateId, nameof(templateId));
      ThrowIf.Argument.IsNull(propertyGroup, nameof(propertyGroup));

      string fileHash = null;
      string zenroVoVersion = null;
      string uniqueSourceRef = null;
      foreach (var group in propertyGroup)
      {
        GetMetadataFields(ref fileHash, ref zenroVoVersion, ref uniqueSourceRef, group);
      }
      return new InternalDropboxItem(configuration, userId) { ZenroVoHash = fileHash, ZenroVoVersion = zenroVoVersion, ZenroVoUniqueSourceRef = uniqueSourceRef };
    }

    /// <summary>
    /// Each ref value changes only when a field with that exact, case-sensitive name appears, so
    /// values the caller passes in survive otherwise; a null group or field list changes nothing.
    /// OriginalUrl goes into uniqueSourceRef.
    /// </summary>
    public static void GetMetadataFields(ref string fileHash, ref string zenroVoVersion, ref string uniqueSourceRef, PropertyGroup propertyGroup)
    {
      if (propertyGroup == null || propertyGroup.Fields == null)
        return;
      foreach (var field in propertyGroup.Fields)
      {
        if ("ZenroVoHash".Equals(field.Name))
          fileHash = field.Value;
        if("OriginalUrl".Equals(field.Name))
          uniqueSourceRef = field.Value;
        if ("ZenroVoVersion".Equals(field.Name))
          zenroVoVersion = field.Value;
      }
    }
    #region Acl

    /// <summary>
    /// Builds a fresh AclItem for each input, in the same order, holding the address as returned by
    /// the domain replacer and every other field copied as is.
    /// </summary>
    public static List<AclItem> AclsWithDomainReplacements(List<AclItem> aclsToUpdate, Configuration configuration, string itemId)
    {
      var newAclList = new List<AclItem>();
      foreach (var item in aclsToUpdate)
      {
        var userEmail = item.User;
        DomainReplacer.ReplaceDomainAddreses(ref userEmail, DomainReplacementType.All, configuration, item);
        Log.Debug("Legacy checker ACL User {0} ({1}) for item {2}", item.User, userEmail, itemId);
        newAclList.Add(new AclItem
        {
          ExpiryDate = item.ExpiryDate,
          PermissionId = item.PermissionId,
          Role = item.Role,
          Scope = item.Scope,
          WithLink = item.WithLink,
          User = userEmail,
          UserDisplayName = item.UserDisplayName
        });
      }

      return newAclList;
    }

    /// <summary>
    /// Sorts ACLs by user, compared case-insensitively, and mutates both non-null inputs. Example:
    /// source {a read, b comment} and destination {a comment, c read} give remove {c read} and add
    /// {b comment}, and update {a read} if AclItem equality tells the two a entries apart.
    /// </summary>
    public static void GetFinalAcls(Configuration configuration, List<AclItem> source, List<AclItem> destination, out List<AclItem> remove, out List<AclItem> update, out List<AclItem> add, string itemId)
    {
      Log.Debug("Building Final ACL rules for item {0}", itemId);
      remove = new List<AclItem>();
      update = new List<AclItem>();
      add = new List<AclItem>();

      if (destination == null)
        destination = new List<AclItem>();
      else
        ListingHelpers.RemoveNoneRoleItems(destination);
      if (source == null)
        source = new List<AclItem>();
      else
        ListingHelpers.RemoveNoneRoleItems(source);

      // Destination users with no source entry are queued for removal and dropped, so the later
      // steps only see users on both sides.
      var owners = destination.Where(aclItem => !source.Any(item => item.User.Equals(aclItem.User, StringComparison.OrdinalIgnoreCase))).ToList();
      remove.AddRange(owners);
      destination.RemoveAll(aclItem => owners.Contains(aclItem));


      add.AddRange(source.Where(item => !destination.Any(aclItem => aclItem.User.Equals(item.User, StringComparison.OrdinalIgnoreCase))));
      // Entries equal to a source entry are unchanged and dropped, leaving destination with only
      // users whose ACL differs.
      destination.RemoveAll(item => source.Contains(item));

      foreach (var aiItemRemove in destination.Except(source).ToList())
      {
        // The source entry for that user is the one queued for update. This match is
        // case-insensitive, like the steps above.
        var update1 = source.FirstOrDefault(item => !string.IsNullOrEmpty(item.User) && item.User.Equals(aiItemRemove.User, StringComparison.OrdinalIgnoreCase));
        if (update1 != null)
          update.Add(update1);
      }

      // Destination now holds only the differing entries, not the original list.
      Log.Debug("Current item/resource {0} ACLs: {1}", itemId, String.Join(",", source.Select(i => i)));
      Log.Debug("Destination item/resource {0} ACLs: {1}", itemId, String.Join(",", destination.Select(i => i)));
      Log.Debug("Result ACLs for item {0} to be added: {1}", itemId, String.Join(",", add.Select(i => i)));
      Log.Debug("Result ACLs for item {0} to be updated: {1}", itemId, String.Join(",", update.Select(i => i)));
      Log.Debug("Result ACLs for item {0} to be removed: {1}", itemId, String.Join(",", remove.Select(i => i)));
    }

    #endregion

    /// <summary>
    /// Reference loops are skipped and nulls are left out by default; any failure, including a null
    /// argument, is logged as a warning instead of being thrown.
    /// </summary>
    public static void OutputArgumentsToTrace(object serializeObject, NullValueHandling nullValueHandling = NullValueHandling.Ignore)
    {
      try
      {
        ThrowIf.Argument.IsNull(serializeObject, nameof(serializeObject));
        var jsonString = JsonConvert.SerializeObject(serializeObject, new JsonSerializerSettings
        {
          NullValueHandling = nullValueHandling,
          ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        });
        Log.Trace("Serialized {0} Json:{1}", serializeObject.GetType().Name, jsonString);
      }
      catch (Exception e)
      {
        Log.Warn(e, "Unable to write {0} to log: {1}", "json content", e.Message);
      }
    }

    /// <summary>
    /// Builds an owner item with user scope for the email, so the result depends on how AclItem
    /// equality treats the fields left at their defaults.
    /// </summary>
    public static bool IsUserOwner(AclItem aclItem, string userEmail)
    {
      if (aclItem == null || String.IsNullOrEmpty(userEmail)) return false;
      return new AclItem {Role = "owner", Scope = AclConstants.ScopeUser, User = userEmail}.Equals(aclItem);
    }

    public static string CheckCreateEmailAddress(string email, string domain)
    {
      if (!StringUtil.IsValidEmail(email))
      {
        email = email + "@" + domain;
        if (!StringUtil.IsValidEmail(email))
          throw new DropboxExporterException(email + " Is Not a valid email");
      }

      return email;
    }

    /// <summary>
    /// Unwraps only one AggregateException level through InnerException; only an
    /// ApiException&lt;PollError&gt; reporting an internal error gives true.
    /// </summary>
    public static bool IsInternalErrorPollingError(Exception ex)
    {
      if (ex == null) return false;
      switch (ex)
      {
        case AggregateException aggEx:
          ex = aggEx.InnerException;
          break;
      }

      switch (ex)
      {
        case DropboxException dbEx:
          if (dbEx is ApiException<PollError>)
            return ((ApiException<PollError>)dbEx).ErrorResponse.IsInternalError;
          break;
      }

      return false;
    }

    /// <summary>
    /// Same unwrapping; true only when folder creation failed with a path error reporting a
    /// conflict.
    /// </summary>
    public static bool IsFolderConflict(Exception ex)
    {
      if (ex == null) return false;
      switch (ex)
      {
        case AggregateException aggEx:
          ex = aggEx.InnerException;
          break;
      }

      switch (ex)
      {
        case DropboxException dbEx:
          if (dbEx is ApiException<CreateFolderError>)
          {
            var pathError = ((ApiException<CreateFolderError>) dbEx).ErrorResponse.AsPath;
            if (pathError.Value.IsConflict)
              return true;
          }

          break;
      }

      return false;
    }
  }
}
