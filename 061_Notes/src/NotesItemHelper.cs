/*
 * Reads Notes document items into plain .NET values: text, text lists, integers and dates. Each
 * reader falls back to a fixed value when an item is missing or of the wrong shape: an empty
 * string, an empty list, int.MinValue or DateTime.MinValue. GetDocumentDate builds on GetItemDate
 * to pick one date per document from a ranked list of date items. A folder filter used by the
 * exporter and a trace dump of view properties sit alongside. The only shared state is the logger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Domino;
using NLog;
using mireza.Migration.Notes;
namespace mireza.Migration.Notes;

/// <summary>
/// Notes Export Helper class
/// </summary>
internal sealed class NotesItemHelper
{
    private static Logger logger = LogManager.GetLogger("NotesExportHelper");

    /// <summary>
    /// A null view name is allowed outright. Names found in FolderLocationMap are checked by their
    /// mapped location with an empty folder name, and every other name is checked by name with
    /// location Other.
    /// </summary>
    internal static bool IsFolderAllowed(mireza.Migration.Core.Configuration configuration, string currentView)
    {
        if (currentView == null)
        {
            return true;
        }

        if (FolderLocationMap.FolderLocations.ContainsKey(currentView))
        {
            return mireza.Migration.Core.FolderNameUtils.AllowFolderMigration(configuration, string.Empty, FolderLocationMap.FolderLocations[currentView]);
        }

        return mireza.Migration.Core.FolderNameUtils.AllowFolderMigration(configuration, currentView, mireza.Migration.Core.Enums.FolderLocation.Other);
    }

    /// <summary>
    /// Reads no view properties and writes nothing unless trace logging is enabled. ColumnNames is
    /// cast to an object array, so the view must return it in that form.
    /// </summary>
    public static void TraceViewDetails(NotesView notesView)
    {
        if (logger.IsTraceEnabled)
        {
            logger.Trace("++++++++++++++++++++++++++++++++++++++++++++++++++");
            logger.Trace("NotesView.ProtectedName() = {0}", notesView.Name);
            logger.Trace("NotesView.Aliases = {0}", notesView.Aliases);
            logger.Trace("NotesView.AutoUpdate = {0}", notesView.AutoUpdate);
            logger.Trace("NotesView.BackgroundColor = {0}", notesView.BackgroundColor);
            logger.Trace("NotesView.ColumnCount = {0}", notesView.ColumnCount);
            foreach (var columnName in (object[])notesView.ColumnNames)
            {
                logger.Trace($"NotesView.ColumnName = {columnName}");
            }

            logger.Trace("NotesView.Created = {0}", notesView.Created);
            logger.Trace("NotesView.EntryCount = {0}", notesView.EntryCount);
            logger.Trace("NotesView.HeaderLines = {0}", notesView.HeaderLines);
            logger.Trace("NotesView.HttpURL = {0}", notesView.HttpURL);
            logger.Trace("NotesView.IsCalendar = {0}", notesView.IsCalendar);
            logger.Trace("NotesView.IsCategorized = {0}", notesView.IsCategorized);
            logger.Trace("NotesView.IsConflict = {0}", notesView.IsConflict);
            logger.Trace("NotesView.IsDefaultView = {0}", notesView.IsDefaultView);
            logger.Trace("NotesView.IsFolder = {0}", notesView.IsFolder);
            logger.Trace("NotesView.IsHierarchical = {0}", notesView.IsHierarchical);
            logger.Trace("NotesView.IsModified = {0}", notesView.IsModified);
            logger.Trace("NotesView.IsPrivate = {0}", notesView.IsPrivate);
            logger.Trace("NotesView.IsProhibitDesignRefresh = {0}", notesView.IsProhibitDesignRefresh);
            logger.Trace("NotesView.LastModified = {0}", notesView.LastModified);
            logger.Trace("NotesView.LockHolders = {0}", notesView.LockHolders);
            logger.Trace("NotesView.NotesURL = {0}", notesView.NotesURL);
            logger.Trace("NotesView.Parent = {0}", notesView.Parent);
            logger.Trace("NotesView.ProtectReaders = {0}", notesView.ProtectReaders);
            logger.Trace("NotesView.Readers = {0}", notesView.Readers);
            logger.Trace("NotesView.RowLines = {0}", notesView.RowLines);
            logger.Trace("NotesView.SelectionFormula = {0}", notesView.SelectionFormula);
            logger.Trace("NotesView.SPACING = {0}", notesView.SPACING);
            logger.Trace("NotesView.TopLevelEntryCount = {0}", notesView.TopLevelEntryCount);
            logger.Trace("NotesView.UniversalID = {0}", notesView.UniversalID);
            logger.Trace("NotesView.ViewInheritedName = {0}", notesView.ViewInheritedName);
        }
    }

    /// <summary>
    /// Gets the list of properties (of any time) and returns as a string
    /// dictionary
    /// </summary>
    /// <param name="notesMessage">The source document</param>
    /// <param name="fieldName"></param>
    /// <returns>string dictionary representation</returns>
    public static Dictionary<string, string> ReadItemsToDictionary(mireza.Migration.Core.Configuration configuration, NotesDocument notesMessage, string fieldName)
    {
        // fieldName only goes to the trace log; the dictionary covers every item on the document,
        // keyed by item name.
        if (logger.IsTraceEnabled)
        {
            logger.Trace("exportDocumentProperties : {0}", fieldName);
            logger.Trace("Document : {0}", notesMessage.UniversalID);
        }

        var result = new Dictionary<string, string>();
        // Items comes back as an array of item objects, and each one is released in the finally
        // whether it was read or not.
        var temp = (Array)notesMessage.Items;
        for (var i = 0; i < temp.Length; i++)
        {
            NotesItem item = null;
            try
            {
                item = (NotesItem)temp.GetValue(i);

                // A string value is stored as it is. Any other value is cast to an object array
                // and joined with ", ", so {"a", "b"} becomes "a, b". An empty array adds no key.
                if (item.Values is string s)
                {
                    result.Add(item.Name, s);
                    if (logger.IsTraceEnabled)
                    {
                        logger.Trace("{0} -> {1}", item.Name, item.Values);
                    }
                }
                else
                {
                    var values = (object[])item.Values;
                    if (values.Length > 0)
                    {
                        var sb = new StringBuilder();
                        var virgule = string.Empty;
                        foreach (var ob in values)
                        {
                            sb.Append(virgule);
                            if (logger.IsTraceEnabled)
                            {
                                logger.Trace("List type {0}", ob?.GetType());
                            }

                            sb.Append(ob);
                            virgule = ", ";
                        }

                        result.Add(item.Name, sb.ToString());
                        if (logger.IsTraceEnabled)
                        {
                            logger.Trace("{0} -> {1}", item.Name, sb);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Errors are swallowed per item. An item whose value is neither a string nor an
                // object array, or whose name repeats an earlier key, is left out and the loop
                // goes on; this release still runs for it.
                if (item != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Joins a multi-value item with ", " and uses ToString for a single value. A missing item or
    /// an empty array gives an empty string. The foreach casts each element to string, so a
    /// non-string element throws, while a null element adds only its separator.
    /// </summary>
    public static string GetItemText(NotesDocument notesMessage, string itemName)
    {
        var value = notesMessage.GetItemValue(itemName);
        if (value == null)
        {
            return string.Empty;
        }

        if (value is object[])
        {
            var sb = new StringBuilder();
            var arrayObject = (object[])value;
            var virgule = string.Empty;
            if (arrayObject.Length > 0)
            {
                foreach (string ob in arrayObject)
                {
                    sb.Append(virgule);
                    sb.Append(ob);
                    virgule = ", ";
                }

                return sb.ToString();
            }

            return string.Empty;
        }

        return value.ToString();
    }

    /// <summary>
    /// Only the first element of a multi-value item counts, so {"Memo", "Reply"} gives "Memo". A
    /// missing item, an empty array or a null first element gives an empty string.
    /// </summary>
    public static string GetFirstItemText(NotesDocument notesMessage, string itemName)
    {
        var value = notesMessage.GetItemValue(itemName);
        if (value == null)
        {
            return string.Empty;
        }

        if (value is object[])
        {
            var arrayObject = (object[])(value);
            if (arrayObject.Length > 0)
            {
                if (arrayObject[0] == null)
                {
                    return string.Empty;
                }

                return arrayObject[0].ToString();
            }

            return string.Empty;
        }

        return value.ToString();
    }

    /// <summary>
    /// int.MinValue stands for both a missing item and text that int.TryParse rejects: "42" gives
    /// 42, but "4.2" gives int.MinValue. Callers must read that value as absent. Parsing uses the
    /// current culture.
    /// </summary>
    public static int GetItemInt(NotesDocument notesMessage, string itemName)
    {
        var value = GetFirstItemText(notesMessage, itemName);
        if (!string.IsNullOrEmpty(value))
        {
            if (int.TryParse(value, out var result))
            {
                return result;
            }
        }

        return int.MinValue;
    }

    /// <summary>
    /// Lists only array values and skips null elements. A single non-array value gives an empty
    /// list, not a one-element list. Each call returns a new list.
    /// </summary>
    public static List<string> GetItemTextList(NotesDocument notesMessage, string itemName)
    {
        var empty = new List<string>();
        var itemValue = notesMessage.GetItemValue(itemName);
        if (itemValue == null)
        {
            return empty;
        }

        if (itemValue is object[])
        {
            foreach (var x in (object[])itemValue)
            {
                if (x != null)
                {
                    empty.Add(x.ToString());
                }
            }

            return empty;
        }

        return empty;
    }

    /// <summary>
    /// Returns the first element only when the value is an array whose first element is a DateTime.
    /// A scalar value, an empty array or another type gives DateTime.MinValue, the sentinel
    /// GetDocumentDate tests for.
    /// </summary>
    public static DateTime GetItemDate(NotesDocument notesMessage, string itemName)
    {
        var itemValue = notesMessage.GetItemValue(itemName);
        if (itemValue == null)
        {
            return DateTime.MinValue;
        }

        var itemValueArray = itemValue as object[];
        if (itemValueArray != null && itemValueArray.Length > 0 && itemValueArray[0] != null)
        {
            if (itemValueArray[0] is DateTime value)
            {
                return value;
            }
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Keeps only the DateTime elements of an array value and drops all others without error.
    /// </summary>
    public static List<DateTime> GetItemDateList(NotesDocument notesMessage, string itemName)
    {
        var empty = new List<DateTime>();
        var itemValue = notesMessage.GetItemValue(itemName);
        if (itemValue == null)
        {
            return empty;
        }

        if (itemValue is object[])
        {
            foreach (var x in (object[])itemValue)
            {
                if (x != null && x is DateTime)
                {
                    empty.Add((DateTime)x);
                }
            }
        }

        return empty;
    }

    /// <summary>
    /// Returns the first date that is not DateTime.MinValue, in this order: posted, Notes modified,
    /// the Created property, created, delivered, primary reply, primary modified, primary created.
    /// All values are read up front, so a failing read throws even when an earlier date would have
    /// won. If every value is MinValue, MinValue is returned.
    /// </summary>
    internal static DateTime GetDocumentDate(NotesDocument notesMessage)
    {
        var postedDate = GetItemDate(notesMessage, NotesConstants.ITEMNAME_POSTED_DATE);
        // Created is cast directly, so it must hold a DateTime. The fallbacks after it only matter
        // when it equals DateTime.MinValue.
        var createdProperty = (DateTime)notesMessage.Created;
        var notesModifiedDate = GetItemDate(notesMessage, NotesConstants.ITEMNAME_NOTES_MODIFIED_DATE);
        var createdDate = GetItemDate(notesMessage, NotesConstants.ITEMNAME_CREATED_DATE);
        var deliveredDate = GetItemDate(notesMessage, NotesConstants.ITEMNAME_DELIVERED_DATE);
        var primaryReplyDate = GetItemDate(notesMessage, NotesConstants.ITEMNAME_PRIMARY_REPLY_DATE);
        var primaryModifiedDate = GetItemDate(notesMessage, NotesConstants.ITEMNAME_PRIMARY_MODIFIED_DATE);
        var primaryCreatedDate = GetItemDate(notesMessage, NotesConstants.ITEMNAME_PRIMARY_CREATED_DATE);
        var documentDate = postedDate;
        if (documentDate.Equals(DateTime.MinValue))
        {
            documentDate = notesModifiedDate;
        }

        if (documentDate.Equals(DateTime.MinValue))
        {
            documentDate = createdProperty;
        }

        if (documentDate.Equals(DateTime.MinValue))
        {
            documentDate = createdDate;
        }

        if (documentDate.Equals(DateTime.MinValue))
        {
            documentDate = deliveredDate;
        }

        if (documentDate.Equals(DateTime.MinValue))
        {
            documentDate = primaryReplyDate;
        }

        if (documentDate.Equals(DateTime.MinValue))
        {
            documentDate = primaryModifiedDate;
        }

        if (documentDate.Equals(DateTime.MinValue))
        {
            documentDate = primaryCreatedDate;
        }

        return documentDate;
    }
}
