/*
 * Builds a user's folder list from a server listing and hands the folders out grouped by kind.
 * RequestItemList fetches the listing with the configured credentials, and ParseItemList walks its
 * XML, passing each entry element to ParseEntry. ParseEntry classifies the folder from its name,
 * scope, parent and path attributes, and keeps it only if its export mode ends up Private. The
 * Get...Items methods filter the accumulated folders list by MailFolderKind, so they return empty
 * lists until RequestItemList has run.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Xml;


using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Scalix;

sealed class ScalixItemCollector
{
    String userUrl;
    /// <summary>
    /// Only ParseEntry adds to this list and nothing clears it, so each RequestItemList call
    /// appends again. FindFolder and GetFoldersByUsage search it in insertion order.
    /// </summary>
    List<ExportFolder> folders = new List<ExportFolder>();
    UserConfiguration userConfiguration;
    public Configuration ExportConfiguration = null;
    private static Logger logger = LogManager.GetLogger(StringLookup.bgo(-1509561903));

    public ScalixItemCollector(Configuration conf, string user, UserConfiguration uc)
    {
        this.ExportConfiguration = conf;
        userUrl = user;
        userConfiguration = uc;
    }

    /// <summary>
    /// Concatenates personal, inbox, sent and deleted folders in that order. Each folder has one
    /// kind, so it appears at most once.
    /// </summary>
    public List<ExportFolder> GetMailItems()
    {
        List<ExportFolder> items = new List<ExportFolder>();
        items.AddRange(GetFoldersByUsage(MailFolderKind.PersonalMail));
        items.AddRange(GetFoldersByUsage(MailFolderKind.InboxMail));
        items.AddRange(GetFoldersByUsage(MailFolderKind.SentItems));
        items.AddRange(GetFoldersByUsage(MailFolderKind.DeletedItems));
        return items;
    }

    /// <summary>
    /// The main calendar is always included, and other Calendar-kind folders only when
    /// MigrateAllCalendars is set.
    /// </summary>
    public List<ExportFolder> GetCalendarItems()
    {
        List<ExportFolder> items = new List<ExportFolder>();
        items.AddRange(GetFoldersByUsage(MailFolderKind.CalendarMain));
        if (ExportConfiguration.MigrateAllCalendars)
        {
            items.AddRange(GetFoldersByUsage(MailFolderKind.Calendar));
        }
        return items;
    }

    public List<ExportFolder> GetContactItems()
    {
        return GetFoldersByUsage(MailFolderKind.Contacts);
    }

    public List<ExportFolder> GetTaskItems()
    {
        return GetFoldersByUsage(MailFolderKind.Tasks);
    }

    public void RequestItemList()
    {
        // A new GUID is appended so each request URL differs.
        string url = userUrl + StringLookup.bgo(-1509562054) + Guid.NewGuid().ToString();

        WebRequestHelper wrHelper = new WebRequestHelper(ExportConfiguration);

        logger.Debug(StringLookup.bgo(-1509562079), url, ScalixUserExporter.BuildUserPath(ExportConfiguration));
        string result = null;
        // The request uses the user path built from the configuration and the configured password.
        // The response text is passed straight to ParseItemList.
        result = wrHelper.MakeGetRequest(url, StringLookup.bgo(-1509560449),
            ScalixUserExporter.BuildUserPath(ExportConfiguration), ExportConfiguration.ScalixPassword, true, 0, null);
        ParseItemList(result);
    }

    private void ParseItemList(String message)
    {
        logger.Debug(StringLookup.bgo(-1509562013), message);
        XmlReader reader = StringUtil.GetReader(message);
        reader.MoveToContent();
        // Every element with the entry name, at any depth, goes to ParseEntry while the reader
        // sits on it, so its attributes are read before the loop moves on.
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(StringLookup.bgo(-1509562177)))
            {
                //Parse this Entry
                logger.Debug(StringLookup.bgo(-1509562190));
                ParseEntry(reader);
            }
        }
    }

    private void ParseEntry(XmlReader reader)
    {
        ExportFolder newEntry = new ExportFolder();
        string path = reader.GetAttribute(StringLookup.bgo(-1509558265));
        string scope = reader.GetAttribute(StringLookup.bgo(-1509562481));
        string name;
        string category = reader.GetAttribute(StringLookup.bgo(-1509562224));
        name = reader.GetAttribute(StringLookup.bgo(-1509562229));
        string url = reader.GetAttribute(StringLookup.bgo(-1509564262));
        string imapUd = reader.GetAttribute(StringLookup.bgo(-1509562119));
        string parent = reader.GetAttribute(StringLookup.bgo(-1509562131));
        string range = reader.GetAttribute(StringLookup.bgo(-1509562138));
        // Int32.Parse throws if this attribute is missing or not a number, which ends the whole
        // listing parse.
        int entryNumber = Int32.Parse(imapUd);
        logger.Debug(StringLookup.bgo(-1509562155), url);


        if (!String.IsNullOrEmpty(url))
        {
            newEntry.SetPath(url);
        }

        if (!String.IsNullOrEmpty(parent))
        {
            newEntry.SetParentPath(parent);
        }

        if (!String.IsNullOrEmpty(range))
        {
            newEntry.SetRange(range);
        }

        newEntry.SetEntryNumber(entryNumber);
        logger.Debug(StringLookup.bgo(-1509562317), entryNumber);

        // The name attribute takes precedence over scope. One fixed name drops the entry, and a
        // name matching none of the listed values leaves the kind as ExportFolder set it.
        if (!String.IsNullOrEmpty(name))
        {
            if (name.Equals(StringLookup.bgo(-1509562363)))
            {
                logger.Debug(StringLookup.bgo(-1509562248));
                return;
            }
            if (name.Equals(StringLookup.bgo(-1509562290)))
            {
                newEntry.SetFolderKind(MailFolderKind.Tasks);
            }
            else if (name.Equals(StringLookup.bgo(-1509562302)))
            {
                newEntry.SetFolderKind(MailFolderKind.DeletedItems);
            }
            else if (name.Equals(StringLookup.bgo(-1509566545)))
            {
                newEntry.SetFolderKind(MailFolderKind.SentItems);
            }
            else if (name.Equals(StringLookup.bgo(-1509566561)))
            {
                newEntry.SetFolderKind(MailFolderKind.CalendarMain);
            }
            else if (name.Equals(StringLookup.bgo(-1509566580)))
            {
                newEntry.SetFolderKind(MailFolderKind.Contacts);
            }

        }
        else if (!String.IsNullOrEmpty(scope))
        {
            // With no name, the scope decides: one value maps to Calendar, another to Contacts,
            // three values drop the entry, and any other value leaves the kind unchanged here.
            if (scope.Equals(StringLookup.bgo(-1509566467)))
            {
                newEntry.SetFolderKind(MailFolderKind.Calendar);
            }
            else if (scope.Equals(StringLookup.bgo(-1509566485)))
            {
                newEntry.SetFolderKind(MailFolderKind.Contacts);
            }
            else if (scope.Equals(StringLookup.bgo(-1509566507)) || scope.Equals(StringLookup.bgo(-1509566521)) || scope.Equals(StringLookup.bgo(-1509566668)))
            {
                logger.Debug(StringLookup.bgo(-1509566685), scope);
                return;
            }
        }
        else
        {
            // With neither name nor scope, the folder inherits Deleted or Sent from its parent,
            // and otherwise becomes PersonalMail. The parent is looked up only among entries kept
            // so far, so a parent listed later or already dropped gives PersonalMail.
            ExportFolder browsableParent = FindFolder(newEntry.GetParentPath());
            if (browsableParent != null)
            {
                if (browsableParent.GetFolderKind() == MailFolderKind.DeletedItems)
                {
                    newEntry.SetFolderKind(MailFolderKind.DeletedItems);
                }
                else if (browsableParent.GetFolderKind() == MailFolderKind.SentItems)
                {
                    newEntry.SetFolderKind(MailFolderKind.SentItems);
                }
                else
                {
                    newEntry.SetFolderKind(MailFolderKind.PersonalMail);
                }
            }
            else
            {
                newEntry.SetFolderKind(MailFolderKind.PersonalMail);
            }
        }
        // The path runs after the branches above and can override their kind with InboxMail.
        if (!String.IsNullOrEmpty(path))
        {
            if (path.Equals(StringLookup.bgo(-1509566605)))
            {
                newEntry.SetDisplayName(path);
                newEntry.SetFolderKind(MailFolderKind.InboxMail);
            }
            else
            {
                if (path.StartsWith(StringLookup.bgo(-1509566617)))
                {
                    newEntry.SetFolderKind(MailFolderKind.InboxMail);
                    // The first six characters are removed before the path becomes the display
                    // name. A path without the prefix is used unchanged.
                    path = path.Substring(6);
                }
                newEntry.SetDisplayName(path);
            }

        }
        logger.Debug(StringLookup.bgo(-1509566630), newEntry.GetDisplayName());
        logger.Debug(StringLookup.bgo(-1509566803), newEntry.GetFolderKind());
        // Three category values map to Private, Shared and Other. Any other category, or none,
        // leaves the export mode as ExportFolder set it.
        if (!String.IsNullOrEmpty(category))
        {
            if (category.Equals(StringLookup.bgo(-1509566729)))
            {
                newEntry.SetExportMode(ShareScope.Private);
            }
            else if (category.Equals(StringLookup.bgo(-1509566747)))
            {
                newEntry.SetExportMode(ShareScope.Shared);
            }
            else if (category.Equals(StringLookup.bgo(-1509566760)))
            {
                newEntry.SetExportMode(ShareScope.Other);
            }
        }
        logger.Debug(StringLookup.bgo(-1509566769), newEntry.GetExportMode());
        // Only entries whose mode is Private are stored. Any other mode is logged and the entry is
        // dropped.
        if (newEntry.GetExportMode() != ShareScope.Private)
        {
            logger.Debug(StringLookup.bgo(-1509566963));
            return;
        }

        logger.Debug(StringLookup.bgo(-1509566870), newEntry);
        folders.Add(newEntry);
    }

    /// <summary>
    /// Returns a new list holding the matching entries in insertion order.
    /// </summary>
    private List<ExportFolder> GetFoldersByUsage(MailFolderKind usage)
    {
        List<ExportFolder> result = new List<ExportFolder>();
        foreach (ExportFolder entry in folders)
        {
            if (entry.GetFolderKind() == usage)
                result.Add(entry);
        }
        return result;
    }

    /// <summary>
    /// Compares the given path with each stored entry's path, taken from its url attribute, using
    /// exact case-sensitive equality. A null or empty input returns null without searching.
    /// </summary>
    private ExportFolder FindFolder(String category)
    {
        if (String.IsNullOrEmpty(category))
        {
            return null;
        }

        foreach (ExportFolder entry in folders)
        {
            if (category.Equals(entry.GetPath()))
                return entry;
        }
        return null;
    }


}
