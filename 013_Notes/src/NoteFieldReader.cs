/*
 * Reads Notes document items and view properties into .NET values, and returns fixed fallbacks
 * when an item is missing or holds no usable value: an empty string, int.MinValue,
 * DateTime.MinValue or an empty list. The single-item readers go through doc.GetItemValue and join
 * multi-value items with "; ". ReadItems walks every item of a document into a name-to-text
 * dictionary and releases each COM item as it goes. GetFirstValidDate chains several GetItemDate
 * lookups into one best-available date. IsFolderAllowed routes folder names through
 * FolderLocationMap before asking FolderNameUtils. All log output goes to one shared logger and is
 * written only when trace logging is enabled.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Domino;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace mireza.Migration.Notes;

internal sealed class NoteFieldReader
{
    /// <summary>
    /// Shared by every method here. Each write is guarded by IsTraceEnabled but made at Debug
    /// level, so it appears only when the logger's level admits Trace.
    /// </summary>
    private static Logger logger = LogManager.GetLogger("mireza.Migration.Notes.Export");

    /// <summary>
    /// A null name is allowed outright. Names that are keys of FolderLocationMap are passed with an
    /// empty name and their mapped location, so "($Inbox)" becomes (config, "", Inbox). Any other
    /// name, including "Inbox" without the parentheses, goes through with its own name and
    /// FolderLocation.Other, which means "($Junk)" and "Junk" both reach Other but with different
    /// names.
    /// </summary>
    internal static bool IsFolderAllowed(Configuration config, string folderName)
    {
        if (folderName == null)
            return true;

        if (FolderLocationMap.FolderLocations.ContainsKey(folderName))
        {
            return FolderNameUtils.AllowFolderMigration(config, string.Empty, FolderLocationMap.FolderLocations[folderName]);
        }
        return FolderNameUtils.AllowFolderMigration(config, folderName, FolderLocation.Other);
    }

    /// <summary>
    /// Retrieve all the details of a Notes view and lists all TRACE
    /// </summary>
    /// <param name="view">View to log</param>
    public static void LogViewDetails(Domino.NotesView view)
    {
        // Every property read below goes to the Domino view object, so the whole block is skipped
        // unless trace logging is on.
        if (logger.IsTraceEnabled)
        {
            logger.Debug(string.Format("Details of view start"));
            logger.Debug(string.Format("Name: {0}", view.Name));
            logger.Debug(string.Format("Aliases: {0}", view.Aliases));
            logger.Debug(string.Format("AutoUpdate: {0}", view.AutoUpdate));
            logger.Debug(string.Format("BackgroundColor: {0}", view.BackgroundColor));
            logger.Debug(string.Format("ColumnCount: {0}", view.ColumnCount));
            // ColumnNames comes back untyped; the cast to object[] lets each column name be logged
            // on its own line.
            foreach (var name in (object[])view.ColumnNames)
            {
                logger.Debug(string.Format("Column: {0}", name));
            }
            logger.Debug(string.Format("Created: {0}", view.Created));
            logger.Debug(string.Format("EntryCount: {0}", view.EntryCount));
            logger.Debug(string.Format("HeaderLines: {0}", view.HeaderLines));
            logger.Debug(string.Format("HttpURL: {0}", view.HttpURL));
            logger.Debug(string.Format("IsCalendar: {0}", view.IsCalendar));
            logger.Debug(string.Format("IsCategorized: {0}", view.IsCategorized));
            logger.Debug(string.Format("IsConflict: {0}", view.IsConflict));
            logger.Debug(string.Format("IsDefaultView: {0}", view.IsDefaultView));
            logger.Debug(string.Format("IsFolder: {0}", view.IsFolder));
            logger.Debug(string.Format("IsHierarchical: {0}", view.IsHierarchical));
            logger.Debug(string.Format("IsModified: {0}", view.IsModified));
            logger.Debug(string.Format("IsPrivate: {0}", view.IsPrivate));
            logger.Debug(string.Format("IsProhibitDesignRefresh: {0}", view.IsProhibitDesignRefresh));
            logger.Debug(string.Format("LastModified: {0}", view.LastModified));
            logger.Debug(string.Format("LockHolders: {0}", view.LockHolders));
            logger.Debug(string.Format("NotesURL: {0}", view.NotesURL));
            logger.Debug(string.Format("Parent: {0}", view.Parent));
            logger.Debug(string.Format("ProtectReaders: {0}", view.ProtectReaders));
            logger.Debug(string.Format("Readers: {0}", view.Readers));
            logger.Debug(string.Format("RowLines: {0}", view.RowLines));
            logger.Debug(string.Format("SelectionFormula: {0}", view.SelectionFormula));
            logger.Debug(string.Format("SPACING: {0}", view.SPACING));
            logger.Debug(string.Format("TopLevelEntryCount: {0}", view.TopLevelEntryCount));
            logger.Debug(string.Format("UniversalID: {0}", view.UniversalID));
            logger.Debug(string.Format("ViewInheritedName: {0}", view.ViewInheritedName));
        }
    }


    /// <summary>
    /// Builds a name-to-text map of every readable item on doc, while html and the UNID are only
    /// logged. A single string is stored as it is, and multi-value items are joined with "; ", so
    /// values "x" and 3 give "x; 3". Items with no values get no entry.
    /// </summary>
    public static Dictionary<string, string> ReadItems(Configuration config, NotesDocument doc, string html)
    {
        if (logger.IsTraceEnabled)
        {
            logger.Debug(string.Format("Document html: {0}", html));
            logger.Debug(string.Format("Document UNID: {0}", doc.UniversalID));
        }

        NotesItem item = null;
        Dictionary<string, string> properties = new Dictionary<string, string>();
        // doc.Items is an untyped COM array, so items are fetched by index through Array.GetValue.
        var items = (Array)doc.Items;
        for (var it = 0; it < items.Length; it = it + 1) {
            // Reset before each fetch so that, if GetValue fails, the finally block does not
            // release the previous iteration's item a second time.
            item = null;
            try
            {
                item = (NotesItem)items.GetValue(it);
                // A lone string value is not wrapped in an array, so it is stored directly and the
                // joining path below is skipped.
                if (item.Values is string)
                {
                    properties.Add(item.Name, item.Values.ToString());
                    if (logger.IsTraceEnabled)
                    {
                        logger.Debug(string.Format("Item name: {0}, Item value: {1}", item.Name, item.Values));
                    }
                    continue;
                }
                // Any other non-array value makes this cast throw, and a null Values makes the
                // Length check throw; both land in the catch and leave the item out.
                var values = (object[])item.Values;
                if (values.Length == 0)
                    continue;
                var sb = new System.Text.StringBuilder();
                string sep = string.Empty;
                foreach (var v in values)
                {
                    sb.Append(sep);
                    sb.Append(v);
                    sep = "; ";
                }
                properties.Add(item.Name, sb.ToString());

                if (logger.IsTraceEnabled)
                {
                    logger.Debug(string.Format("Item name: {0}, Item value: {1}", item.Name, sb.ToString()));
                }
            }
            catch (Exception)
            {
                // A failure on one item skips only that item and the rest of the document is still
                // read. This includes Dictionary.Add rejecting a repeated item name, so the first
                // item with a given name is the one kept.
                continue;
            }
            finally
            {
                // Runs on every path, including the continue statements, so each fetched COM item
                // is released before the next one is read.
                if (item != null)
                {
                    Marshal.ReleaseComObject(item);
                }
            }
        }

        return properties;

    }

    /// <summary>
    /// The item's values as text ("a; b" for several), empty when the item is missing.
    /// </summary>
    public static string GetDocumentItemValue(NotesDocument doc, String key)
    {
        return GetItemText(doc, key);
    }

    /// <summary>
    /// The item's first date, DateTime.MinValue when the item is missing.
    /// </summary>
    public static DateTime GetDocumentItemValueDate(NotesDocument doc, String key)
    {
        return GetItemDate(doc, key);
    }

    /// <summary>
    /// Reads the item through its NotesItem text rather than its values, which also gives text for
    /// name, rich-text and number items; empty when the item is missing.
    /// </summary>
    public static string GetItemValueStringWorkaround(NotesDocument doc, String key)
    {
        // Only the first item with this name is read, and a null Text also becomes an empty
        // string.
        var item = doc.GetFirstItem(key);
        return item == null ? string.Empty : item.Text ?? string.Empty;
    }

    /// <summary>
    /// A scalar value is returned through ToString, and an array is joined with "; ", so "a", "b",
    /// "c" gives "a; b; c". A null element adds nothing but its separator, so "x", null gives "x;
    /// ".
    /// </summary>
    public static string GetItemText(NotesDocument doc, String key)
    {
        var value = doc.GetItemValue(key);
        if (value == null)
            return string.Empty;
        if (value is object[])
        {
            var values = (object[])value;
            string sep = string.Empty;
            if (values.Length == 0)
                return string.Empty;
            var sb = new System.Text.StringBuilder();
            foreach (var v in values)
            {
                sb.Append(sep);
                sb.Append(v);
                sep = "; ";
            }
            return sb.ToString();
        }
        return value.ToString();
    }

    /// <summary>
    /// Unlike GetItemText, only the first element of an array is used, so "a", "b" gives "a". An
    /// empty array or a null first element gives an empty string.
    /// </summary>
    public static string GetFirstItemText(NotesDocument doc, String key)
    {
        var value = doc.GetItemValue(key);
        if (value == null)
            return string.Empty;
        if (value is object[])
        {
            var values = (object[])value;
            if (values.Length == 0)
                return string.Empty;
            else
                if (values[0] == null)
                return string.Empty;
            return values[0].ToString();
        }
        return value.ToString();
    }

    /// <summary>
    /// int.MinValue marks a missing, empty or non-numeric first value. For example, "42" gives 42,
    /// while "4.5" or "" gives int.MinValue.
    /// </summary>
    public static int GetItemInt(NotesDocument doc, String key)
    {
        var value = GetFirstItemText(doc, key);
        if (!string.IsNullOrEmpty(value))
        {
            int val = 0;
            if (Int32.TryParse(value, out val))
            {
                return val;
            }
        }
        return int.MinValue;
    }

    /// <summary>
    /// Only array values produce entries, and null elements are dropped, so "a", null, "b" gives
    /// ["a", "b"]. A scalar value returns the empty list, just as a missing item does.
    /// </summary>
    public static List<string> GetItemTextList(NotesDocument doc, String key)
    {
        var lst = new List<string>();
        var value = doc.GetItemValue(key);
        if (value == null)
            return lst;
        if (value is object[])
        {
            var values = (object[])value;
            foreach (var v in values)
            {
                if (v != null)
                {
                    lst.Add(v.ToString());
                }
            }
            return lst;
        }
        return lst;
    }

    /// <summary>
    /// Only the first array element is checked, and only a DateTime counts. Date-like text, an
    /// empty array or a scalar value all give DateTime.MinValue, the sentinel that
    /// GetFirstValidDate tests for.
    /// </summary>
    public static DateTime GetItemDate(NotesDocument doc, String key)
    {
        var value = doc.GetItemValue(key);
        if (value == null)
            return DateTime.MinValue;
        if (value is object[])
        {
            var v = value as object[];
            if (v.Length > 0)
            {
                if (v[0] != null && v[0] is DateTime)
                {
                    return (DateTime)v[0];
                }
            }

        }
        return DateTime.MinValue;
    }
    
    /// <summary>
    /// Keeps every DateTime element in order and skips nulls and other types; a missing or scalar
    /// value gives an empty list.
    /// </summary>
    public static List<DateTime> GetItemDateList(NotesDocument doc, String key)
    {
        var lst = new List<DateTime>();
        var value = doc.GetItemValue(key);
        if (value == null)
            return lst;
        if (value is object[])
        {
            var values = (object[])value;
            foreach (var v in values)
            {
                if (v != null && v is DateTime)
                {
                    lst.Add((DateTime)v);
                }
            }
        }
        return lst;
    }

    /// <summary>
    /// Every candidate is read up front. The first one not equal to DateTime.MinValue then wins, in
    /// the order PostDate, Date, Created, $Updated, $LastModified, $from, _CalendarAlteredTime,
    /// DeliveredDate. For example, with no PostDate but a Date item, Date is returned even if
    /// Created is later. If all of them are MinValue, MinValue is returned.
    /// </summary>
    internal static DateTime GetFirstValidDate(NotesDocument note)
    {
        DateTime dtTo = GetItemDate(note,"$from");
        DateTime dtAltered = GetItemDate(note, "_CalendarAlteredTime");
        DateTime dtDate = GetItemDate(note, "Date");
        DateTime dtPostDate = GetItemDate(note, "PostDate");
        DateTime dtLastModified = GetItemDate(note, "$LastModified");
        DateTime dtUpdated = GetItemDate(note, "$Updated");
        DateTime dtDelivered = GetItemDate(note, "DeliveredDate");
        // Created comes from the document itself rather than an item and is cast straight to
        // DateTime. The fallbacks after it are reached only when it equals DateTime.MinValue.
        DateTime dtCreated = (DateTime)note.Created;

        //Return the first of all dates with a value.
        DateTime res = dtPostDate;
        if (res.Equals(DateTime.MinValue))
            res = dtDate;
        if (res.Equals(DateTime.MinValue))
            res = dtCreated;
        if (res.Equals(DateTime.MinValue))
            res = dtUpdated;
        if (res.Equals(DateTime.MinValue))
            res = dtLastModified;

        if (res.Equals(DateTime.MinValue))
            res = dtTo;
        if (res.Equals(DateTime.MinValue))
            res = dtAltered;
        if (res.Equals(DateTime.MinValue))
            res = dtDelivered;

        return res;
    }
}
