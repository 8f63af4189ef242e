/*
 * Turns XML responses from SharePoint web services into the migration's internal list, item,
 * permission, role, site and user objects. Each public parser except CreateLibraryItem runs
 * ValidateResponse, which throws on an embedded error message, before loading the XML; ParseRoles,
 * ParseSiteData and ParseUsers do so only for non-empty input. List and library parsing walks
 * XmlDocument child nodes and reads required attributes directly, so a missing one throws.
 * Permission, role, site and user parsing use LINQ to XML over "row" elements in the
 * "#RowsetSchema" namespace.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.MigrationApi;
using Microsoft.SharePoint.Client;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Type = System.Type;

internal sealed class SharePointXmlParser
{
    internal static Logger Log = LogManager.GetCurrentClassLogger();


    /// <summary>
    /// Only "row" children of "_SPParameters" elements become lists, and every attribute read below
    /// must be present. The ID may be wrapped in braces, which are trimmed before the Guid parse.
    /// </summary>
    public static List<InternalSharePointList> ParseSharePointLists(string xml)
    {
        ValidateResponse(xml);

        var doc = new XmlDocument();
        doc.LoadXml(xml);
        var list = doc.GetElementsByTagName("_SPParameters");


        var items = new List<InternalSharePointList>();

        foreach (XmlNode spParameters in list)
        {
            if (spParameters.Name != "_SPParameters") continue;
            for (var i = 0; i < spParameters.ChildNodes.Count; i++)
            {
                if (spParameters.ChildNodes[i].Name != "row") continue;
                var seed = new InternalSharePointList();
                seed.ServerRelativeUrl = spParameters.ChildNodes[i].Attributes["ServerRelativeUrl"].Value;
                seed.Id = new Guid(spParameters.ChildNodes[i].Attributes["ID"].Value.Trim(new char[] { '{', '}' }));
                seed.Title = spParameters.ChildNodes[i].Attributes["Title"].Value;
                seed.BaseType = spParameters.ChildNodes[i].Attributes["BaseType"].Value;
                seed.BaseTemplate = Convert.ToInt32(spParameters.ChildNodes[i].Attributes["BaseTemplate"].Value);
                // Convert.ToBoolean accepts only "True" or "False" in any letter case, so "1" or
                // "0" in Hidden or EnableVersioning throws and aborts the whole parse.
                seed.Hidden = Convert.ToBoolean(spParameters.ChildNodes[i].Attributes["Hidden"].Value);
                seed.ItemCount = Convert.ToInt32(spParameters.ChildNodes[i].Attributes["ItemCount"].Value);
                seed.EnableVersioning = Convert.ToBoolean(spParameters.ChildNodes[i].Attributes["EnableVersioning"].Value);
                seed.Hash = string.Empty;

                // The format ends in a literal " UTC", so the text must carry that suffix exactly.
                // No DateTimeStyles are given, so the result is not marked or adjusted as UTC.
                var created = DateTime.ParseExact(spParameters.ChildNodes[i].Attributes["CreateDate"].Value, "yyyy-MM-dd HH:mm:ss UTC", CultureInfo.InvariantCulture);
                seed.Created = created;

                var modified = DateTime.ParseExact(spParameters.ChildNodes[i].Attributes["LastDate"].Value, "yyyy-MM-dd HH:mm:ss UTC", CultureInfo.InvariantCulture);
                seed.Modified = modified;

                items.Add(seed);
            }
        }
        return items;
    }


    /// <summary>
    /// Each row's attribute set is mapped through UnusedMarker.csl into a permission object.
    /// Entries whose AccessRights equal "No Access", in any letter case, are then dropped before
    /// the count is logged.
    /// </summary>
    public static List<SharePointPermissionObject> ParsePermissionObjects(string xml)
    {
        ValidateResponse(xml);
        var items = new List<SharePointPermissionObject>();
        var xdoc = XDocument.Parse(xml);
        if (xdoc != null)
        {
            items = xdoc.Descendants(XName.Get("row", "#RowsetSchema"))
                .Select(element => UnusedMarker.csl(element.Attributes()))
                .ToList();
        }
        items.RemoveAll(ex => ex.AccessRights.Equals("No Access", StringComparison.OrdinalIgnoreCase));
        Log.Debug("Found {0} permission entries", items.Count);
        return items;

    }
    /// <summary>
    /// Only z:row children of nodes named s:data become items, one CreateLibraryItem call each, in
    /// document order; other nodes are skipped.
    /// </summary>
    public static List<InternalSharePointItem> ParseLibraryItems(string xml, XmlNodeList nodes, Configuration config, string listServerRelativeUrl)
    {
        ValidateResponse(xml);
        var allItems = new List<InternalSharePointItem>();

        foreach (XmlNode node in nodes)
        {
            Log.Debug("Found {0} nodes with name s:data", node.ChildNodes.Count);
            if (node.Name == "s:data")
            {
                for (var i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == "z:row")
                    {

                        var item = CreateLibraryItem(config, listServerRelativeUrl, node, i);
                        allItems.Add(item);
                    }
                }
            }
        }

        return allItems;
    }
    /// <summary>
    /// Builds one item from the z:row at index i of node. ows_ID, ows_Created, ows_FSObjType,
    /// ows_File_x0020_Size, ows_Modified, ows_FileRef and ows_UniqueId are required, and a missing
    /// one throws. Editor, author and checkout user are optional.
    /// </summary>
    public static InternalSharePointItem CreateLibraryItem(Configuration config, string listServerRelativeUrl, XmlNode node, int i)
    {


        var item = new InternalSharePointItem(config, listServerRelativeUrl);
        //Dealing with the strangeness in the XML where we want the second part of: 3;#SharePoint:Document or 4;#SharePoint:Folder
        var pathPrefix = node.ChildNodes[i].Attributes["ows_ID"].Value;

        var createDate = node.ChildNodes[i].Attributes["ows_Created"].Value;
        var fsTypeValue = node.ChildNodes[i].Attributes["ows_FSObjType"].Value;

        // Convert.ToDateTime reads the text with the current culture, so the created and modified
        // dates depend on the machine's culture settings.
        item.Created = Convert.ToDateTime(createDate);

        // Lookup-style values arrive as prefix;#value, and GetValue strips the raw ows_ID plus
        // ";#". For example, with ows_ID "3", "3;#1024" becomes "1024". An empty result counts as
        // size 0.
        var rep = GetValue(node.ChildNodes[i].Attributes["ows_File_x0020_Size"].Value, pathPrefix);
        item.FileSize = string.IsNullOrEmpty(rep) ? 0 : Convert.ToInt64(rep);

        var fsType = GetValue(fsTypeValue, pathPrefix);

        // Only a stripped FSObjType of "1" marks a folder; any other value makes a file.
        item.IsFolder = fsType == "1";

        var lastModified = node.ChildNodes[i].Attributes["ows_Modified"].Value;
        item.LastModified = Convert.ToDateTime(lastModified);

        item.ServerRelativeUrl = node.ChildNodes[i].Attributes["ows_FileRef"].Value;
        ((InternalBase)item).Id = item.ServerRelativeUrl;
        // Name is the last "/" segment of FileRef, while Id, StreamLocation and
        // OriginalUriLocation all hold the full FileRef.
        item.Name = node.ChildNodes[i].Attributes["ows_FileRef"].Value.Split('/').Last();
        if (node.ChildNodes[i].Attributes["ows_Editor"] != null)
        {
            item.LastModifiedBy = node.ChildNodes[i].Attributes["ows_Editor"].Value;
        }
        if (node.ChildNodes[i].Attributes["ows_Author"] != null)
        {
            item.CreatedBy = node.ChildNodes[i].Attributes["ows_Author"].Value;
        }

        //If the Item is checked out to a particular user
        if (node.ChildNodes[i].Attributes["ows_CheckoutUser"]?.Value?.Length > 0)
        {
            // A missing or empty ows_CheckoutUser falls to the None branch.
            item.CheckOutType = (int)CheckOutType.Offline;
        }
        else
        {
            item.CheckOutType = (int)CheckOutType.None;
        }

        item.StreamLocation = node.ChildNodes[i].Attributes["ows_FileRef"].Value;
        item.OriginalUriLocation = node.ChildNodes[i].Attributes["ows_FileRef"].Value;

        var uniqueId = GetValue(node.ChildNodes[i].Attributes["ows_UniqueId"].Value, pathPrefix);

        // Braces are removed and the text lower-cased, so "{ABC}" becomes "abc".
        item.UniqueId = uniqueId.Trim(new char[] { '{', '}' }).ToLower();
        var id = GetValue(node.ChildNodes[i].Attributes["ows_ID"].Value, pathPrefix);
        // Throws if the stripped ID is not an integer.
        item.ItemId = Convert.ToInt32(id);
        item.AclItems = new List<AclItem>();

        item.StreamType = DocumentLocationType.SimpleUrl;
        item.FolderDepth = PathHelper.GetFolderDepth(item.ServerRelativeUrl);

        return item;
    }
    /// <summary>
    /// Each User element is parsed inside its own try block, so a failing user is logged and
    /// skipped while the rest continue. Missing attributes keep their defaults, and a non-numeric
    /// ID leaves Id unset.
    /// </summary>
    public static List<OneDriveUserCollection.Result> ParseOneDriveUsers(string xml)
    {
        ValidateResponse(xml);
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        var list = doc.GetElementsByTagName("User");

        var items = new List<OneDriveUserCollection.Result>();

        foreach (XmlNode user in list)
        {
            try
            {
                var item = new OneDriveUserCollection.Result();
                if (user.Attributes != null && user.Attributes["ID"] != null)
                {
                    if (int.TryParse(user.Attributes["ID"].Value, out int id))
                    {
                        item.Id = id;
                    }
                }
                if (user.Attributes != null && user.Attributes["Name"] != null)
                {
                    item.Title = user.Attributes["Name"].Value;
                }
                if (user.Attributes != null && user.Attributes["Email"] != null)
                {
                    item.Email = user.Attributes["Email"].Value;
                }

                if (user.Attributes != null && user.Attributes["LoginName"] != null)
                {
                    item.LoginName = user.Attributes["LoginName"].Value;
                }

                if (user.Attributes != null && user.Attributes["IsSiteAdmin"] != null)
                {
                    item.IsSiteAdmin = Convert.ToBoolean(user.Attributes["IsSiteAdmin"].Value);
                }
                items.Add(item);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Exception occured {0}", ex.Message);
            }
        }
        Log.Debug("Found {0} one drive User", items.Count);
        return items;
    }


    /// <summary>
    /// Appends ";#" to prefix and, when that text occurs anywhere in item, drops the first
    /// prefix-length characters. For example, prefix "4" turns "4;#SharePoint:Folder" into
    /// "SharePoint:Folder", while "Folder" without the marker comes back unchanged.
    /// </summary>
    private static string GetValue(string item, string prefix)
    {
        prefix += ";#";

        if (item.IndexOf(prefix) != -1)
        {
            return item.Substring(prefix.Length);
        }
        return item;
    }

    /// <summary>
    /// Any non-empty error text set by XmlTextExtractor.ExtractText is raised as a plain Exception,
    /// which stops the caller before its XML is parsed.
    /// </summary>
    public static void ValidateResponse(string xml)
    {
        var errorMessage = string.Empty;
        XmlTextExtractor.ExtractText(xml, ref errorMessage);
        if (!string.IsNullOrEmpty(errorMessage))
        {
            throw new Exception(errorMessage);
        }
    }

    /// <summary>
    /// Null or empty input returns an empty list without validation.
    /// </summary>
    public static List<SharePointRoleWithAccessRights> ParseRoles(string xml)
    {
        var roles = new List<SharePointRoleWithAccessRights>();

        if (!string.IsNullOrEmpty(xml))
        {
            ValidateResponse(xml);
            var xdoc = XDocument.Parse(xml);
            if (xdoc != null)
            {
                roles = xdoc.Descendants(XName.Get("row", "#RowsetSchema")).Select(
                    element => {
                        var allRights = new[]
                        {
                        "EmptyMask", "ViewListItems", "AddListItems", "EditListItems", "DeleteListItems",
                        "ApproveItems", "OpenItems", "ViewVersions", "DeleteVersions", "CancelCheckout",
                        "ManagePersonalViews", "ManageLists", "ViewApplicationPages", "Open",
                        "ViewPages", "AddAndCustomizePages", "ApplyThemeAndBorder", "ApplyStyleSheets",
                        "ViewUsageData", "CreateSSCSite", "ManageSubwebs", "CreateGroups", "ManagePermissions",
                        "BrowseDirectories", "BrowseUserInfo", "AddDelPrivateWebParts", "UpdatePersonalWebParts",
                        "ManageWeb", "UseRemoteAPIs", "ManageAlerts", "CreateAlerts", "EditMyUserInfo", "EnumeratePermissions", "FullMask"
                        };
                        // The Permission string is read from its end: right b uses the character
                        // at index 33 - b, so EmptyMask reads the last of the 34 characters and
                        // FullMask the first. A right is listed when that character's lowest bit
                        // is clear, and a string shorter than 34 characters throws. Roles are then
                        // sorted with the most rights first.
                        return new SharePointRoleWithAccessRights
                        {
                            RoleDefId=Convert.ToInt32(element.Attribute("ID").Value), 
                            AccessRights = Enumerable.Range(0, allRights.Length).Where(b => (element.Attribute("Permission").Value[allRights.Length - b - 1] & '\x0001') == 0).Select(b => allRights[b]).ToArray(),
                            ParentWebUrl = element.Attribute("ParentWebUrl")?.Value
                        };
                    }
                    ).OrderByDescending(ex => ex.AccessRights.Length).ToList();
            }

            Log.Debug("Found {0} role entries", roles.Count);
        }

        return roles;

    }
    /// <summary>
    /// Returns null for empty input. Otherwise it builds site data from the first row only, and
    /// First throws when the response has no rows.
    /// </summary>
    public static SharePointSiteData ParseSiteData(string xml)
    {
        SharePointSiteData data = null;

        if (!string.IsNullOrEmpty(xml))
        {
            ValidateResponse(xml);
            var xdoc = XDocument.Parse(xml);
            if (xdoc != null)
            {
                data = xdoc.Descendants(XName.Get("row", "#RowsetSchema")).Select(ex =>  PermissionsHelper.CreateSharePointSiteData(ex.Attributes())).First();
                
            }
        }
        return data;
    }

    /// <summary>
    /// Empty input gives an empty list. The AD, ID, Login, Email, SiteAdmin and Type attributes are
    /// required and GUID is optional. Only a SiteAdmin of "1" marks an admin, and Groups starts
    /// empty.
    /// </summary>
    public static List<SharePointUser> ParseUsers(string xml)
    {
        var users = new List<SharePointUser>();
        if (!string.IsNullOrEmpty(xml))
        {
            ValidateResponse(xml);
            var xdoc = XDocument.Parse(xml);
            if (xdoc != null)
            {
                XNamespace ns = "#RowsetSchema";
                users = xdoc.Descendants(ns + "row").Select(ex =>
                    new SharePointUser
                    {
                        UserId = new UserId
                        {
                            NameId = ex.Attribute("AD").Value,
                            NameIdIssuer = ex.Attribute("GUID")?.Value
                        },
                        DisplayName = ex.Attribute("ID").Value,
                        LoginName = ex.Attribute("Login").Value,
                        Mail = ex.Attribute("Email").Value,
                        Groups = new List<SharePointGroup>(),
                        IsSiteAdmin = ex.Attribute("SiteAdmin").Value == "1",
                        UserType = ex.Attribute("Type").Value
                    }).ToList();
            }

            Log.Debug("Found {0} users", users.Count);
        }

        return users;
    }
}
