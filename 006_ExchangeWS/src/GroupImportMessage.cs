using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;

/// <summary>
/// Import Message
/// </summary>
internal sealed class GroupImportMessage : ImportMessageBase
{
    private Item item;

    /// <summary>
    /// Initializes a new instance of the <see cref="GroupImportMessage" /> class.
    /// </summary>
    /// <param name="itemId">The item identifier.</param>
    /// <param name="itemCount">The item count.</param>
    public GroupImportMessage(string itemId, int itemCount) : base(itemId, itemCount)
    {
    }

    /// <summary>
    /// Gets the item.
    /// </summary>
    /// <value>
    /// The item.
    /// </value>
    public Item GetItem()
    {
        return this.item;
    }

    /// <summary>
    /// Sets the item.
    /// </summary>
    /// <value>
    /// The item.
    /// </value>
    public void SetItem(Item item)
    {
        this.item = item;
    }

    /// <summary>
    /// Gets the group identifier from item identifier.
    /// </summary>
    /// <param name="itemId">The item identifier.</param>
    /// <param name="configUnique">The config unique.</param>
    /// <returns>Group ID.</returns>
    public static string FormatGroupId(ItemId itemId, string configUnique)
    {
        // The item identifier and config unique value together form the group identifier, so the
        // same list exported under different configurations gets distinct identifiers.
        return string.Format(StringTable.xp(1968688944), itemId.Id, configUnique);
    }

    /// <summary>
    /// Converts from distribution list item.
    /// </summary>
    /// <param name="config">The configuuration.</param>
    /// <param name="item">The item.</param>
    /// <param name="configUnique">The config unique.</param>
    /// <param name="addressBook">The address book.</param>
    /// <returns>
    /// GroupEntry Object.
    /// </returns>
    public static InternalGroup CreateInternalGroup(Configuration config, Item item, string configUnique, string addressBook)
    {
        // The group name comes from the item's display name, and its identifier is built with the
        // same format used when messages are created, so both sides match.
        var group = new InternalGroup(config, configUnique)
        {
            Id = GroupImportMessage.FormatGroupId(item.ItemId, configUnique),
            Name = item.DisplayName,
            AddressBook = addressBook
        };

        return group;
    }

    /// <summary>
    /// Converts from an internal group.
    /// </summary>
    /// <param name="config">The configuration.</param>
    /// <param name="group">The group.</param>
    /// <param name="members">The member items.</param>
    /// <returns>
    /// Group import message.
    /// </returns>
    public static GroupImportMessage CreateGroupMessage(Configuration config, InternalGroup group, System.Collections.Generic.List<Item> members)
    {
        // The item count passed to the base is zero for group messages.
        var message = new GroupImportMessage(group.Id, 0);
        message.SetItem(ExchangeItemPropertyBuilder.CreateImportItem(group.Name, members, config.MigrationPlatformImport));

        ((System.Collections.Generic.List<ExtendedProperty>)message.GetItem().ExtendedProperties).Add(new ExtendedProperty(new PropertyName(StringTable.xp(1968688940)), StringUtil.GetTagOrMd5(group.Id)));
        return message;
    }

    /// <summary>
    /// Converts from an internal group.
    /// </summary>
    /// <param name="config">The configuration.</param>
    /// <param name="group">The group.</param>
    /// <returns>
    /// Group import message.
    /// </returns>
    public static GroupImportMessage CreateGroupMessage(Configuration config, InternalGroup group)
    {
        // A group with no members still produces an import item, built from an empty member list.
        return GroupImportMessage.CreateGroupMessage(config, group, new System.Collections.Generic.List<Item>());
    }
}
