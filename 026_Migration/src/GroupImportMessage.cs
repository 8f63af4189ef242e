/*
 * Builds group records from Exchange items and wraps them as import messages that carry a
 * contact-list item. CreateGroup derives the group id from the Exchange item id and import name.
 * CreateGroupMessage reuses that id as the message id and builds the list item from the members.
 * It then tags the item with a value derived from the group's metadata id.
 */
using mireza.Migration.ExchangeWS;
using System.Collections.Generic;
using mireza.Common;
using Independentsoft.Exchange;
using NLog;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;

internal sealed class GroupImportMessage : ImportMessageBase
{
  public GroupImportMessage(string id, int size)
    : base(id, (long) size)
  {
  }

  /// <summary>
  /// Null until SetItem is called.
  /// </summary>
  private Item item = null;

  public Item GetItem()
  {
    return item;
  }

  public void SetItem(Item value)
  {
    item = value;
  }

  public static string FormatItemId(ItemId itemId, string importName)
  {
    return string.Format(ResourceTextLookup.LookupString(-1681637646), itemId.Id, importName);
  }

  public static InternalGroup CreateGroup(Configuration configuration, Item item, string importName, string addressBook)
  {
    InternalGroup group = new InternalGroup(configuration, importName);
    group.Id = GroupImportMessage.FormatItemId(item.ItemId, importName);
    group.Name = item.DisplayName;
    group.AddressBook = addressBook;
    return group;
  }

  public static GroupImportMessage CreateGroupMessage(Configuration configuration, InternalGroup group, List<Item> members)
  {
    // The message id is the group id, and the size is always 0.
    GroupImportMessage message = new GroupImportMessage(group.Id, 0);
    message.SetItem(ContactListItemBuilder.CreateListItem(group.Name, members, configuration.MigrationPlatformImport));
    // Depends on SetItem having just run; GetItem would otherwise return null here.
    message.GetItem().ExtendedProperties.Add(new ExtendedProperty(new PropertyName(ResourceTextLookup.LookupString(-1681637690)), StringUtil.GetTagOrMd5(group.GetMetadataId())));
    return message;
  }

  /// <summary>
  /// Creates a group message with no members.
  /// </summary>
  public static GroupImportMessage CreateGroupMessage(Configuration configuration, InternalGroup group)
  {
    return GroupImportMessage.CreateGroupMessage(configuration, group, new List<Item>());
  }
}
