/*
 * Holds fixed lists of Exchange property paths for fetching items, messages, contacts, tasks,
 * appointments and folders, built once as static fields. Most getters return the shared static
 * list itself, so every caller sees the same instance, and adding to or removing from a returned
 * list changes it for all later callers. Several sets start from a library-provided list, such as
 * ContactPropertyPath.AllPropertyPaths, and append extra MAPI properties. GetMigrationProperties
 * is the exception: it builds a new list on each call, adding the configured extended MAPI
 * properties to the fixed migration set.
 */
using Independentsoft.Exchange;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// All members are static; the public constructor does nothing.
/// </summary>
internal sealed class PropertyPathSets
{
  public PropertyPathSets()
  {
  }

  /// <summary>
  /// The minimal identity and date fields shared by items, with both sent time and appointment
  /// start time so either kind can be dated.
  /// </summary>
  private static readonly List<PropertyPath> itemBaseProperties = new List<PropertyPath>()
  {
    ItemPropertyPath.ItemId,
    ItemPropertyPath.ItemClass,
    ItemPropertyPath.DisplayName,
    ItemPropertyPath.Subject,
    MessagePropertyPath.SentTime,
    AppointmentPropertyPath.StartTime
  };
  private static readonly List<PropertyPath> messageBaseProperties = new List<PropertyPath>(PropertyPathSets.itemBaseProperties)
  {
    MessagePropertyPath.SentTime
  };
  /// <summary>
  /// Item id and class plus a few MAPI properties, for reading extended data alongside identity.
  /// </summary>
  private static readonly List<PropertyPath> extendedItemProperties = new List<PropertyPath>()
  {
    ItemPropertyPath.ItemId,
    ItemPropertyPath.ItemClass,
    MapiPropertyDefinitions.PropertyId35,
    MapiPropertyDefinitions.PropertyTag23809,
    MapiPropertyDefinitions.PropertyTag3102,
    MapiPropertyDefinitions.PropertyId33303
  };
  /// <summary>
  /// Header fields for messages: delivery and submit times, flags and several MAPI properties.
  /// </summary>
  private static readonly List<PropertyPath> messageHeaderProperties = new List<PropertyPath>()
  {
    MapiPropertyDefinitions.PropertyId35,
    MapiPropertyDefinitions.PropertyId3,
    MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME,
    MapiPropertyTag.PR_CLIENT_SUBMIT_TIME,
    MapiPropertyTag.PR_MESSAGE_FLAGS,
    MapiPropertyDefinitions.PropertyId33321
  };
  /// <summary>
  /// The same as the header set, with the internet message id appended as the last entry.
  /// </summary>
  private static readonly List<PropertyPath> messageHeaderWithIdProperties = new List<PropertyPath>()
  {
    MapiPropertyDefinitions.PropertyId35,
    MapiPropertyDefinitions.PropertyId3,
    MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME,
    MapiPropertyTag.PR_CLIENT_SUBMIT_TIME,
    MapiPropertyTag.PR_MESSAGE_FLAGS,
    MapiPropertyDefinitions.PropertyId33321,
    MapiPropertyTag.PR_INTERNET_MESSAGE_ID
  };
  /// <summary>
  /// Copied from MessagePropertyPath.CmtPropertyPaths when the type is first initialised;
  /// GetMigrationProperties copies it again on each call.
  /// </summary>
  private static readonly List<PropertyPath> migrationProperties = new List<PropertyPath>(MessagePropertyPath.CmtPropertyPaths);
  /// <summary>
  /// The library's full contact property list plus one extra MAPI property.
  /// </summary>
  private static readonly List<PropertyPath> contactProperties = new List<PropertyPath>(ContactPropertyPath.AllPropertyPaths)
  {
    MapiPropertyDefinitions.PropertyId32995
  };
  /// <summary>
  /// All task properties plus the task recurrence property published by ExchangeFolderScanner.
  /// </summary>
  private static readonly List<PropertyPath> taskProperties = new List<PropertyPath>(TaskPropertyPath.AllPropertyPaths)
  {
    ExchangeFolderScanner.taskRecurrenceProperty
  };
  /// <summary>
  /// All appointment properties plus the same MAPI header fields that messages use, so appointments
  /// can be dated and flagged like messages.
  /// </summary>
  private static readonly List<PropertyPath> appointmentProperties = new List<PropertyPath>(AppointmentPropertyPath.AllPropertyPaths)
  {
    MapiPropertyDefinitions.PropertyId35,
    MapiPropertyDefinitions.PropertyId3,
    MapiPropertyDefinitions.PropertyId33321,
    MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME,
    MapiPropertyTag.PR_CLIENT_SUBMIT_TIME,
    MapiPropertyTag.PR_MESSAGE_FLAGS
  };
  /// <summary>
  /// Only id and display name, enough to list and match folders.
  /// </summary>
  private static readonly List<PropertyPath> folderProperties = new List<PropertyPath>()
  {
    FolderPropertyPath.FolderId,
    FolderPropertyPath.DisplayName
  };
  private static readonly List<PropertyPath> messageDetailProperties = new List<PropertyPath>()
  {
    ItemPropertyPath.Subject,
    MessagePropertyPath.ToRecipients,
    MessagePropertyPath.CcRecipients,
    MessagePropertyPath.BccRecipients,
    MessagePropertyPath.ReceivedTime,
    MessagePropertyPath.InternetMessageId,
    MessagePropertyPath.From,
    MessagePropertyPath.InReplyTo
  };
  /// <summary>
  /// Lightweight fields for listing items: size, creation and received times, attachments and draft
  /// state.
  /// </summary>
  private static readonly List<PropertyPath> itemSummaryProperties = new List<PropertyPath>()
  {
    ItemPropertyPath.ItemClass,
    ItemPropertyPath.ItemId,
    ItemPropertyPath.Size,
    ItemPropertyPath.Subject,
    ItemPropertyPath.CreatedTime,
    ItemPropertyPath.HasAttachments,
    MessagePropertyPath.ReceivedTime,
    MessagePropertyPath.IsDraft
  };
  /// <summary>
  /// Fields for listing appointments, including instance type and recurrence, so occurrences can be
  /// told apart from single meetings.
  /// </summary>
  private static readonly List<PropertyPath> appointmentSummaryProperties = new List<PropertyPath>()
  {
    ItemPropertyPath.ItemClass,
    ItemPropertyPath.ItemId,
    ItemPropertyPath.Subject,
    AppointmentPropertyPath.StartTime,
    AppointmentPropertyPath.EndTime,
    AppointmentPropertyPath.InstanceType,
    AppointmentPropertyPath.IsRecurring,
    AppointmentPropertyPath.IsMeeting
  };

  public static List<PropertyPath> GetItemBaseProperties() => PropertyPathSets.itemBaseProperties;

  public static List<PropertyPath> GetMessageBaseProperties() => PropertyPathSets.messageBaseProperties;

  public static List<PropertyPath> GetExtendedItemProperties() => PropertyPathSets.extendedItemProperties;

  /// <summary>
  /// Returns a fresh list each time, so callers may change it without touching the static migration
  /// set.
  /// </summary>
  public static List<PropertyPath> GetMigrationProperties(Configuration configuration)
  {
    List<PropertyPath> propertyPathList = new List<PropertyPath>();
    foreach (PropertyPath propertyPath in PropertyPathSets.migrationProperties)
      propertyPathList.Add(propertyPath);
    // A null or empty ExtendedMapiProperties leaves only the fixed migration paths.
    if (configuration.ExtendedMapiProperties != null && configuration.ExtendedMapiProperties.Count > 0)
    {
      foreach (ExtendedMapiPropertyName mapiProperty in configuration.ExtendedMapiProperties)
      {
        // An entry whose Type cannot be parsed or whose property cannot be built is skipped
        // silently, so one bad configured entry does not stop the rest from being added.
        try
        {
          propertyPathList.Add(new CustomPropertyName(mapiProperty.Name, mapiProperty.Guid)
          {
            Type = Enum<MapiPropertyType>.Parse(mapiProperty.Type)
          });
        }
        catch (System.Exception)
        {
        }
      }
    }
    // The fixed paths always come first, followed by the configured ones in configuration order.
    return propertyPathList;
  }

  public static List<PropertyPath> GetMessageHeaderProperties() => PropertyPathSets.messageHeaderProperties;

  public static List<PropertyPath> GetContactProperties() => PropertyPathSets.contactProperties;

  public static List<PropertyPath> GetMessageHeaderWithIdProperties() => PropertyPathSets.messageHeaderWithIdProperties;

  public static List<PropertyPath> GetTaskProperties() => PropertyPathSets.taskProperties;

  public static List<PropertyPath> GetAppointmentProperties() => PropertyPathSets.appointmentProperties;

  public static List<PropertyPath> GetFolderProperties() => PropertyPathSets.folderProperties;

  public static List<PropertyPath> GetMessageDetailProperties() => PropertyPathSets.messageDetailProperties;

  public static List<PropertyPath> GetItemSummaryProperties() => PropertyPathSets.itemSummaryProperties;

  public static List<PropertyPath> GetAppointmentSummaryProperties() => PropertyPathSets.appointmentSummaryProperties;
}
