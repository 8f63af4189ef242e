/*
 * Turns raw XML web-service responses into list, item, permission, role, user and site-data
 * objects. Each method that takes raw text passes it to ValidateResponse before reading it, so an
 * error reported by the extractor becomes an exception rather than a partial result. The parsers
 * either walk XmlDocument nodes and read attributes directly, or select elements with LINQ to XML
 * and read them through XmlParsing.GetValue. ParseItems calls ParseItem once per matching child
 * row, and ParseItem uses RemoveIdPrefix to strip an id-based prefix from several values. The only
 * shared state is the static logger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NLog;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;

/// <summary>
/// Stateless set of static parsers; the instance constructor creates nothing that any method uses.
/// </summary>
internal sealed class SharePointXmlParser
{
    public SharePointXmlParser()
    {
    }

    /// <summary>
    /// One logger for the whole class, shared by all static methods, used for debug counts and
    /// per-user warnings.
    /// </summary>
    internal static Logger Log = LogManager.GetLogger(StringTable.xp(1968630329));

    /// <summary>
    /// Returns one InternalSharePointList per matching child element of each matching container
    /// element. An attribute that is read here but missing makes the Attributes indexer return
    /// null, so the parse fails with a NullReferenceException instead of skipping that list.
    /// </summary>
    public static List<InternalSharePointList> ParseListsXml(string raw)
    {
        ValidateResponse(raw);

        // Convert the XML to inner SharePoint lists
        XmlDocument xmlGetHash = new XmlDocument();
        xmlGetHash.LoadXml(raw);

        var items = xmlGetHash.GetElementsByTagName(StringTable.xp(1968630276));
        List<InternalSharePointList> allLists = new List<InternalSharePointList>();

        foreach (XmlNode node in items)
        {
            if (node.Name == StringTable.xp(1968630276))
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == StringTable.xp(1968660791))
                    {
                        InternalSharePointList isp = new InternalSharePointList();
                        isp.DefaultViewUrl = node.ChildNodes[i].Attributes[StringTable.xp(1968630280)].Value;
                        var charsToTrim = new[] { '{', '}' };
                        // Braces are trimmed before parsing, so
                        // "{0f8fad5b-d9cb-469f-a165-70867728950e}" and the bare form both become
                        // the same Guid.
                        isp.Id = new Guid(node.ChildNodes[i].Attributes[StringTable.xp(1968630586)].Value.Trim(charsToTrim));
                        isp.Title = node.ChildNodes[i].Attributes[StringTable.xp(1968660724)].Value;
                        isp.BaseType = node.ChildNodes[i].Attributes[StringTable.xp(1968630373)].Value;
                        isp.BaseTemplate = Convert.ToInt32(node.ChildNodes[i].Attributes[StringTable.xp(1968630356)].Value);
                        // Convert.ToBoolean accepts only "True" or "False" in any letter case; "1"
                        // or "0" would throw FormatException.
                        isp.Hidden = Convert.ToBoolean(node.ChildNodes[i].Attributes[StringTable.xp(1968630337)].Value);
                        isp.ItemCount = Convert.ToInt32(node.ChildNodes[i].Attributes[StringTable.xp(1968629174)].Value);
                        isp.EnableVersioning = Convert.ToBoolean(node.ChildNodes[i].Attributes[StringTable.xp(1968629158)].Value);
                        // The hash is left empty here and is not computed by this parser.
                        isp.Hash = string.Empty;

                        // Parsed with one exact format from the string table and the invariant
                        // culture, so a date in any other layout throws FormatException instead of
                        // being read by machine culture.
                        DateTime created = DateTime.ParseExact(node.ChildNodes[i].Attributes[StringTable.xp(1968678563)].Value, StringTable.xp(1968629149), System.Globalization.CultureInfo.InvariantCulture);
                        isp.Created = created;

                        DateTime modified = DateTime.ParseExact(node.ChildNodes[i].Attributes[StringTable.xp(1968669134)].Value, StringTable.xp(1968629149), System.Globalization.CultureInfo.InvariantCulture);
                        isp.Modified = modified;

                        allLists.Add(isp);
                    }
                }

            }
        }
        return allLists;
    }

    /// <summary>
    /// Selects every element with the given name and namespace, builds a permission object from its
    /// attributes, then drops those whose AccessRights match a fixed string table value, ignoring
    /// letter case.
    /// </summary>
    public static List<SharePointPermissionObject> ParsePermissionObjects(string raw)
    {
        ValidateResponse(raw);

        List<SharePointPermissionObject> objs = new List<SharePointPermissionObject>();
        XDocument data = XDocument.Parse(raw);

        if (data != null)
        {
            objs =
                (from t in data.Descendants(XName.Get(StringTable.xp(1968629237), StringTable.xp(1968629222)))
                 select PermissionParser.ParsePermission(t.Attributes())).ToList();
        }

        objs.RemoveAll(s => s.AccessRights.Equals(StringTable.xp(1968696386), StringComparison.OrdinalIgnoreCase));
        // The logged count is taken after the filter, so it reflects only the permissions that are
        // returned.
        Log.Debug(string.Format(StringTable.xp(1968629028), objs.Count));
        return objs;
    }

    /// <summary>
    /// The raw text is only validated here; the items themselves come from the already loaded
    /// nodes, and the caller must pass nodes that belong to that same response.
    /// </summary>
    public static List<InternalSharePointItem> ParseItems(string raw, XmlNodeList nodes, Configuration Configuration, string SiteUrl)
    {
        ValidateResponse(raw);

        // Convert the XML to inner SharePoint items
        List<InternalSharePointItem> items = new List<InternalSharePointItem>();

        foreach (XmlNode node in nodes)
        {
            // Logs the child count of every node, including nodes whose name does not match and
            // which are then skipped.
            Log.Debug(string.Format(StringTable.xp(1968696577), node.ChildNodes.Count));

            if (node.Name == StringTable.xp(1968696595))
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == StringTable.xp(1968696678))
                    {
                        // Gets all the metadata.
                        InternalSharePointItem sharePointListItem =
                            ParseItem(Configuration, SiteUrl, node, i);

                        items.Add(sharePointListItem);
                    }
                }
            }
        }


        return items;
    }

    /// <summary>
    /// Builds one item from the child at index i of node; the caller must ensure i is in range. It
    /// does not call ValidateResponse itself. Attributes read without a null check must be present,
    /// while the two user attributes and the checkout attribute are optional.
    /// </summary>
    public static InternalSharePointItem ParseItem(Configuration Configuration, string SiteUrl, XmlNode node, int i)
    {
        InternalSharePointItem sharePointListItem = new InternalSharePointItem(Configuration, SiteUrl);

        string id = node.ChildNodes[i].Attributes[StringTable.xp(1968630415)].Value;
        string created = node.ChildNodes[i].Attributes[StringTable.xp(1968629104)].Value;
        // Convert.ToDateTime uses the current culture, unlike the exact invariant parse used for
        // lists, so the same text can give different dates on machines with different regional
        // settings.
        sharePointListItem.Created = Convert.ToDateTime(created);

        string fileSize = RemoveIdPrefix(node.ChildNodes[i].Attributes[StringTable.xp(1968629090)].Value, id);
        // An empty size after prefix removal counts as 0 rather than failing the conversion.
        sharePointListItem.FileSize = string.IsNullOrEmpty(fileSize) ? 0 : Convert.ToInt64(fileSize);
        string folderValue = RemoveIdPrefix(node.ChildNodes[i].Attributes[StringTable.xp(1968629060)].Value, id);
        sharePointListItem.IsFolder = folderValue == StringTable.xp(1968695598);
        string modified = node.ChildNodes[i].Attributes[StringTable.xp(1968628912)].Value;
        sharePointListItem.LastModified = Convert.ToDateTime(modified);
        sharePointListItem.ServerRelativeUrl = node.ChildNodes[i].Attributes[StringTable.xp(1968628899)].Value;
        ((InternalBase)sharePointListItem).Id = sharePointListItem.ServerRelativeUrl;

        // The title is the last path segment, e.g. "/sites/a/Docs/report.docx" gives
        // "report.docx"; a URL ending in '/' gives an empty title.
        sharePointListItem.Title = node.ChildNodes[i].Attributes[StringTable.xp(1968628899)].Value.Split('/').Last();
        if (node.ChildNodes[i].Attributes[StringTable.xp(1968628895)] != null)
        {
            sharePointListItem.LastModifiedBy = node.ChildNodes[i].Attributes[StringTable.xp(1968628895)].Value;
        }

        if (node.ChildNodes[i].Attributes[StringTable.xp(1968628979)] != null)
        {
            sharePointListItem.CreatedBy = node.ChildNodes[i].Attributes[StringTable.xp(1968628979)].Value;
        }
        // Any non-empty value in this attribute marks the item as checked out on the server; a
        // missing or empty value falls back to Inherit.
        if (node.ChildNodes[i].Attributes[StringTable.xp(1968628950)] != null && !string.IsNullOrEmpty(node.ChildNodes[i].Attributes[StringTable.xp(1968628950)].Value))
        {
            sharePointListItem.CheckOutType = (int)SharePointCheckoutType.Server;
        }
        else
        {
            sharePointListItem.CheckOutType = (int)SharePointCheckoutType.Inherit;
        }
        sharePointListItem.StreamLocation = node.ChildNodes[i].Attributes[StringTable.xp(1968628941)].Value;
        // Both locations start from the same attribute value; StreamType below marks it as
        // server-relative.
        sharePointListItem.OriginalUriLocation = node.ChildNodes[i].Attributes[StringTable.xp(1968628941)].Value;

        string uniqueId = RemoveIdPrefix(node.ChildNodes[i].Attributes[StringTable.xp(1968628773)].Value, id);
        var charsToTrim = new[] { '{', '}' };
        // Braces are trimmed and the text is lowercased, so "{ABC-12}" is stored as "abc-12".
        sharePointListItem.UniqueId = uniqueId.Trim(charsToTrim).ToLower();

        string itemId = RemoveIdPrefix(node.ChildNodes[i].Attributes[StringTable.xp(1968630415)].Value, id);
        // The item id is read from the same attribute as id but after prefix removal, and must
        // then be a valid Int32 or the conversion throws.
        sharePointListItem.ItemId = Convert.ToInt32(itemId);

        // Metadata and ACL lists start empty and are filled elsewhere, not by this parser.
        sharePointListItem.SharePointMetaData = new List<SharePointMetaData>();
        sharePointListItem.AclItems = new List<AclItem>();
        sharePointListItem.StreamType = DocumentLocationType.ServerRelative;
        sharePointListItem.FolderDepth = PathHelper.GetFolderDepth(sharePointListItem.ServerRelativeUrl);
        return sharePointListItem;
    }

    /// <summary>
    /// Returns one result per matching element, in document order. A failure on one element is
    /// logged as a warning and that element is skipped while the rest continue, so the count can be
    /// lower than the number of elements.
    /// </summary>
    public static List<OneDriveUserCollection.Result> ParseUserCollection(string raw)
    {
        ValidateResponse(raw);

        XmlDocument xmlGetHash = new XmlDocument();
        xmlGetHash.LoadXml(raw);

        XmlNodeList items = xmlGetHash.GetElementsByTagName(StringTable.xp(1968700026));


        List<OneDriveUserCollection.Result> users = new List<OneDriveUserCollection.Result>();
        foreach (XmlNode var in items)
        {
            try
            {
                OneDriveUserCollection.Result od = new OneDriveUserCollection.Result();

                int id;
                // Id keeps its default when the attribute is missing or not an integer, so a bad
                // id does not drop the user.
                if (var.Attributes != null && var.Attributes[StringTable.xp(1968630586)] != null && int.TryParse(var.Attributes[StringTable.xp(1968630586)].Value, out id))
                {
                    od.Id = id;
                }
                if (var.Attributes != null && var.Attributes[StringTable.xp(1968630563)] != null)
                {
                    od.Title = var.Attributes[StringTable.xp(1968630563)].Value;
                }
                if (var.Attributes != null && var.Attributes[StringTable.xp(1968630630)] != null)
                {
                    od.Email = var.Attributes[StringTable.xp(1968630630)].Value;
                }
                if (var.Attributes != null && var.Attributes[StringTable.xp(1968630646)] != null)
                {
                    od.LoginName = var.Attributes[StringTable.xp(1968630646)].Value;
                }
                if (var.Attributes != null && var.Attributes[StringTable.xp(1968630634)] != null)
                {
                    // Only this conversion can throw inside the loop, which sends the user to the
                    // catch block.
                    od.IsSiteAdmin = Convert.ToBoolean(var.Attributes[StringTable.xp(1968630634)].Value);
                }

                users.Add(od);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, StringTable.xp(1968628752) + ex.Message);
            }
        }

        Log.Debug(string.Format(StringTable.xp(1968628846), users.Count));
        return users;
    }

    /// <summary>
    /// Builds a tag from id plus a fixed suffix; if that tag occurs anywhere in value, the first
    /// tag-length characters are cut off. With suffix S, id "7" and value "7S1024" give "1024"; a
    /// value without the tag is returned unchanged.
    /// </summary>
    private static string RemoveIdPrefix(string value, string id)
    {
        id += StringTable.xp(1968629671);
        if (value.IndexOf(id) != -1)
        {
            return value.Substring(id.Length);
        }
        return value;
    }

    /// <summary>
    /// Runs the extractor only for its error output; any non-empty error text is thrown as a plain
    /// Exception carrying that text, and the extracted text is discarded.
    /// </summary>
    public static void ValidateResponse(string raw)
    {
        string error = string.Empty;
        XmlTextExtractor.ExtractText(raw, ref error);
        if (!string.IsNullOrEmpty(error))
        {
            throw new Exception(error);
        }
    }

    /// <summary>
    /// Empty or null input returns an empty list without validation.
    /// </summary>
    public static List<SharePointRoleWithAccessRights> ParseRoles(string raw)
    {
        List<SharePointRoleWithAccessRights> roleDefs = new List<SharePointRoleWithAccessRights>();
        if (!string.IsNullOrEmpty(raw))
        {
            ValidateResponse(raw);
            var data = XDocument.Parse(raw);

            if (data != null)
            {
                // Roles are sorted so the longest AccessRights string comes first, e.g. lengths 3,
                // 10 and 5 come out as 10, 5, 3; equal lengths keep document order because
                // OrderByDescending is stable.
                roleDefs = data.Descendants(XName.Get(StringTable.xp(1968629672), StringTable.xp(1968629222))).
                    Select(x => new SharePointRoleWithAccessRights()
                    {
                        Id = XmlParsing.GetValue<int>(x.Attributes(), StringTable.xp(1968630586)),
                        RoleName = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630563)),
                        AccessRights = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630550))
                    }).OrderByDescending(s => s.AccessRights.Length)
                    .ToList();
            }

            Log.Debug(string.Format(StringTable.xp(1968629651), roleDefs.Count));


        }

        return roleDefs;
    }

    /// <summary>
    /// Empty or null input returns null without validation or parsing; otherwise every matching
    /// element is mapped and the list is handed to CollectionHelper.arj, whose result is returned.
    /// </summary>
    public static GetUserInfoUser ParseUserInfo(string raw)
    {
        GetUserInfoUser user = null;

        if (!string.IsNullOrEmpty(raw))
        {
            ValidateResponse(raw);
            var data = XDocument.Parse(raw);

            if (data != null)
            {
                user = CollectionHelper.arj(
                    data.Descendants(XName.Get(StringTable.xp(1968700026), StringTable.xp(1968629222)))
                        .Select(
                            x =>
                                new GetUserInfoUser()
                                {
                                    Id = XmlParsing.GetValue<int>(x.Attributes(), StringTable.xp(1968630586)),
                                    Sid = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630540)),
                                    Name = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630563)),
                                    LoginName =
                                        XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630646)),
                                    Email = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630630)),
                                    Notes =
                                        XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968649581)),
                                    IsSiteAdmin =
                                        XmlParsing.GetValue<bool>(x.Attributes(), StringTable.xp(1968630634)),
                                    IsDomainGroup =
                                        XmlParsing.GetValue<bool>(x.Attributes(), StringTable.xp(1968630596))
                                }).ToList());
            }

            // The fixed message is logged even when no user element was found.
            Log.Debug(StringTable.xp(1968629729));
        }

        return user;
    }

    /// <summary>
    /// Uses a different namespace entry from the other LINQ parsers. First throws
    /// InvalidOperationException when no matching element exists, while empty input returns null.
    /// </summary>
    public static SharePointSiteData ParseSiteData(string raw)
    {
        SharePointSiteData sp = null;

        if (!string.IsNullOrEmpty(raw))
        {
            ValidateResponse(raw);
            XDocument data = XDocument.Parse(raw);

            if (data != null)
            {
                sp = data.Descendants(XName.Get(StringTable.xp(1968629703), StringTable.xp(1968696807)))
                        .Select(
                            x =>
                                new SharePointSiteData()
                                {
                                    Id = XmlParsing.GetValue<Guid>(x.Attributes(), StringTable.xp(1968630586)),
                                    Title = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968660724)),
                                    Url = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630448)),
                                    Description =
                                        XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630458)),
                                    Language = XmlParsing.GetValue<int>(x.Attributes(), StringTable.xp(1968630420)),
                                    Theme = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630427))
                                }).First();
            }

        }
        return sp;
    }

    /// <summary>
    /// Empty or null input returns an empty list; every user created here is marked as a User
    /// principal.
    /// </summary>
    public static List<SharePointUser> ParseUsers(string raw)
    {
        List<SharePointUser> siteUser = new List<SharePointUser>();

        if (!string.IsNullOrEmpty(raw))
        {
            ValidateResponse(raw);
            var data = XDocument.Parse(raw);
            if (data != null)
            {
                XNamespace ns = StringTable.xp(1968629705);
                siteUser = data.Descendants(ns + StringTable.xp(1968629541)).
                    Select(x => new SharePointUser()
                    {
                        Id = XmlParsing.GetValue<int>(x.Attributes(), StringTable.xp(1968630415)),
                        Email = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630524)),
                        LoginName = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630508)),
                        IsSiteAdmin = Convert.ToBoolean(XmlParsing.GetValue<int>(x.Attributes(), StringTable.xp(1968630483))),
                        PrincipalType = SharePointPrincipalType.User,
                        Title = XmlParsing.GetValue<string>(x.Attributes(), StringTable.xp(1968630473))
                    }).ToList();
            }

            Log.Debug(string.Format(StringTable.xp(1968629551), siteUser.Count));
        }

        return siteUser;
    }
}
