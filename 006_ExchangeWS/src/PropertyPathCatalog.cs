/*
 * Supplies fixed sets of property paths for items, messages, contacts, tasks, appointments and
 * folders. Most sets are built once as static lists, and a getter hands out the same list instance
 * on every call. Only the message set is rebuilt on each call. It is a fresh copy of the base
 * message paths, extended with custom MAPI properties taken from the configuration.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Report;
using Independentsoft.Exchange;

internal sealed class PropertyPathCatalog
{
    // Fields
    private static readonly List<PropertyPath> ItemSummaryPaths = new List<PropertyPath> { ItemPropertyPath.ItemId, ItemPropertyPath.ItemClass, ItemPropertyPath.DisplayName, ItemPropertyPath.Subject };
    /// <summary>
    /// Starts with item id and class, like the summary set, then adds four MAPI properties from the
    /// catalog.
    /// </summary>
    private static readonly List<PropertyPath> ItemIdentityPaths = new List<PropertyPath> { ItemPropertyPath.ItemId, ItemPropertyPath.ItemClass, MapiPropertyCatalog.PropertyId35, MapiPropertyCatalog.PropertyTag23809, MapiPropertyCatalog.PropertyTag3102, MapiPropertyCatalog.PropertyId33303 };
    private static readonly List<PropertyPath> MessageHeaderPaths = new List<PropertyPath> { MapiPropertyCatalog.PropertyId35, MapiPropertyCatalog.PropertyId3, MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyTag.PR_CLIENT_SUBMIT_TIME, MapiPropertyTag.PR_MESSAGE_FLAGS, MapiPropertyCatalog.PropertyId33321 };
    /// <summary>
    /// Has the six entries of MessageHeaderPaths in the same order, then PR_INTERNET_MESSAGE_ID as
    /// a seventh.
    /// </summary>
    private static readonly List<PropertyPath> MessageHeaderWithIdPaths = new List<PropertyPath> { MapiPropertyCatalog.PropertyId35, MapiPropertyCatalog.PropertyId3, MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyTag.PR_CLIENT_SUBMIT_TIME, MapiPropertyTag.PR_MESSAGE_FLAGS, MapiPropertyCatalog.PropertyId33321, MapiPropertyTag.PR_INTERNET_MESSAGE_ID };
    /// <summary>
    /// Every message property path, then Subject; BuildMessagePaths copies this list and never
    /// changes it.
    /// </summary>
    private static readonly List<PropertyPath> MessagePaths = new List<PropertyPath>(MessagePropertyPath.AllPropertyPaths) { ItemPropertyPath.Subject };
    private static readonly List<PropertyPath> ContactDefaultPaths = new List<PropertyPath>(ContactPropertyPath.AllPropertyPaths) { MapiPropertyCatalog.PropertyId32995 };
    private static readonly List<PropertyPath> TaskDefaultPaths = new List<PropertyPath>(TaskPropertyPath.AllPropertyPaths) { FolderMapper.StoredPropertyId };
    /// <summary>
    /// Every appointment path, then the six header properties of MessageHeaderPaths in a different
    /// order.
    /// </summary>
    private static readonly List<PropertyPath> AppointmentDefaultPaths = new List<PropertyPath>(AppointmentPropertyPath.AllPropertyPaths) { MapiPropertyCatalog.PropertyId35, MapiPropertyCatalog.PropertyId3, MapiPropertyCatalog.PropertyId33321, MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyTag.PR_CLIENT_SUBMIT_TIME, MapiPropertyTag.PR_MESSAGE_FLAGS };
    private static readonly List<PropertyPath> FolderDefaultPaths = new List<PropertyPath> { FolderPropertyPath.FolderId, FolderPropertyPath.DisplayName };
    private static readonly List<PropertyPath> MessageSummaryPaths = new List<PropertyPath> { ItemPropertyPath.Subject, MessagePropertyPath.ToRecipients, MessagePropertyPath.CcRecipients, MessagePropertyPath.BccRecipients, MessagePropertyPath.ReceivedTime, MessagePropertyPath.InternetMessageId, MessagePropertyPath.From, MessagePropertyPath.InReplyTo };

    /// <summary>
    /// Returns the shared static list itself rather than a copy, so a change made by one caller is
    /// seen by every later caller; the other getters behave the same way.
    /// </summary>
    public static List<PropertyPath> GetItemSummaryPaths()
    {
        return ItemSummaryPaths;
    }

    public static List<PropertyPath> GetItemIdentityPaths()
    {
        return ItemIdentityPaths;
    }

    /// <summary>
    /// Returns a new list: the base message paths first, then one custom property per configured
    /// extended MAPI property, in configuration order. With a null or empty configured list, the
    /// result matches MessagePaths entry for entry.
    /// </summary>
    public static List<PropertyPath> BuildMessagePaths(Configuration configuration)
    {
        // Copying into a fresh list keeps the added custom properties out of the shared
        // MessagePaths list.
        var tags = new List<PropertyPath>();
        foreach (var tag in MessagePaths)
        {
            tags.Add(tag);
        }
        if (configuration.ExtendedMapiProperties != null && configuration.ExtendedMapiProperties.Count > 0)
        {
            foreach (var propertyName in configuration.ExtendedMapiProperties)
            {
                try
                {
                    // Each entry gets its name, its GUID and a MapiPropertyType parsed from its
                    // type string; if building or parsing throws, that entry is dropped and the
                    // loop goes on with the next.
                    tags.Add(new CustomPropertyName(propertyName.Name, propertyName.Guid)
                    {
                        Type = Enum<MapiPropertyType>.Parse(propertyName.Type)
                    });
                }
                catch (Exception)
                {
                }
            }
        }
        return tags;
    }

    public static List<PropertyPath> GetMessageHeaderPaths()
    {
        return MessageHeaderPaths;
    }

    public static List<PropertyPath> GetContactDefaultPaths()
    {
        return ContactDefaultPaths;
    }

    public static List<PropertyPath> GetMessageHeaderWithIdPaths()
    {
        return MessageHeaderWithIdPaths;
    }

    public static List<PropertyPath> GetTaskDefaultPaths()
    {
        return TaskDefaultPaths;
    }

    public static List<PropertyPath> GetAppointmentDefaultPaths()
    {
        return AppointmentDefaultPaths;
    }

    public static List<PropertyPath> GetFolderDefaultPaths()
    {
        return FolderDefaultPaths;
    }

    public static List<PropertyPath> GetMessageSummaryPaths()
    {
        return MessageSummaryPaths;
    }
}
