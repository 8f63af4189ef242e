using System;
using System.Collections.Generic;
using System.Xml.Linq;
using mireza.Migration.ExchangeWS;
using mireza.Migration.SharePoint;

/// <summary>
/// SharePoint Permission on a SharePoint File or Folder Object based on XML attributes
/// </summary>
internal sealed class PermissionParser
{
    /// <summary>
    /// Create new instance of the SharePoint Permission Object Based on OnPremise SharePoint Object
    /// </summary>
    /// <param name="spPermissionRole">XML attributes based on the Role Assignment</param>
    /// <returns>basic data of a SharePoint Permission</returns>
    internal static SharePointPermissionObject ParsePermission(IEnumerable<XAttribute> spPermissionRole)
    {
        if (spPermissionRole == null)
            throw new ArgumentNullException("spPermissionRole");

        SharePointPermissionObject spPermission = new SharePointPermissionObject();

        SharePointOnPremiseBasePermissions permissionLevel;
        string permissionLevelRaw = XmlParsing.GetValue<string>(spPermissionRole, "rolePermissionMask");

        // A mask of -1 maps straight to FullMask instead of going through Enum.Parse. A missing or
        // non-numeric mask throws here.
        if (Convert.ToInt64(permissionLevelRaw) == -1)
        {
            permissionLevel = SharePointOnPremiseBasePermissions.FullMask;
        }
        else
        {
            // Enum.Parse accepts numeric strings, even values with no named member. Matching is
            // case-insensitive.
            permissionLevel = (SharePointOnPremiseBasePermissions)Enum.Parse(typeof(SharePointOnPremiseBasePermissions), permissionLevelRaw, true);
        }

        // The variable now holds the level name, not the raw mask. For a value with no matching
        // name, ToString gives the number back.
        permissionLevelRaw = permissionLevel.ToString();

        string permissionUserName = string.Empty;

        // Users are named by login and groups by group name, so only one attribute is read.
        if (XmlParsing.GetValue<bool>(spPermissionRole, "isUser"))
        {
            permissionUserName = XmlParsing.GetValue<string>(spPermissionRole, "loginName");
        }
        else
        {
            permissionUserName = XmlParsing.GetValue<string>(spPermissionRole, "groupName");
        }

        spPermission.AccessRights = permissionLevelRaw;
        spPermission.MemberIsUser = XmlParsing.GetValue<bool>(spPermissionRole, "isUser");
        spPermission.MemberName = permissionUserName;

        return spPermission;

    }
}
