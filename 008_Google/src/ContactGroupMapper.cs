/*
 * Converts between Google contact group entries and internal groups in both directions.
 * ToInternalGroup builds an InternalGroup from a fetched GroupEntry and returns only the group.
 * ToGroupEntry wraps an InternalGroup in a new mapper whose entry carries the internal Id three
 * times: as an extended property, as the key and as the batch Id, so batch results can be tied
 * back to the source group.
 */
using mireza.Common;
using mireza.Migration.Core;
using Google.GData.Contacts;
using Google.GData.Extensions;

internal sealed class ContactGroupMapper : IEntryHolder
{
    private GroupEntry data;

    private InternalGroup internalGroup;

    private string trimmedUri;

    /// <summary>
    /// Private, so mappers come only from the static factory methods.
    /// </summary>
    private ContactGroupMapper()
    {
    }

    public static string ExtendedPropertyName = "GCE-Id";

    public Google.GData.Client.AbstractEntry GetEntry()
    {
        return data;
    }

    public void SetEntry(Google.GData.Client.AbstractEntry entry)
    {
        data = (GroupEntry)entry;
    }

    public InternalGroup Group()
    {
        return internalGroup;
    }

    public void Group(InternalGroup group)
    {
        internalGroup = group;
    }

    public string GetKey()
    {
        return trimmedUri;
    }

    public void SetKey(string key)
    {
        trimmedUri = key;
    }

    public static InternalGroup ToInternalGroup(Configuration configuration, GroupEntry entry, string owner)
    {
        var privateInternalGroup = new ContactGroupMapper();

        var group = new InternalGroup(configuration, owner);

        // Lower-casing before hashing gives URIs that differ only in letter case the same Id.
        group.Id = StringUtil.MD5(entry.Id.AbsoluteUri.ToLowerInvariant());
        group.UserId = owner;
        group.Name = entry.Title.Text;
        group.AddressBook = StringResolver.GetString(1460001143);
        privateInternalGroup.Group(group);

        // SystemGroup is set only when the entry names one; otherwise the group keeps whatever its
        // constructor gave it.
        if (!string.IsNullOrEmpty(entry.SystemGroup))
            privateInternalGroup.Group().SystemGroup = entry.SystemGroup;

        return privateInternalGroup.Group();
    }

    public static ContactGroupMapper ToGroupEntry(InternalGroup internalGroup)
    {
        var privateInternalGroup = new ContactGroupMapper();
        // A null or empty name becomes "no title", so the entry always has title text.
        privateInternalGroup.SetEntry(new GroupEntry { Title = { Text = string.IsNullOrEmpty(internalGroup.Name) ? "no title" : internalGroup.Name } });

        var propertyId = new ExtendedProperty
        {
            Name = ExtendedPropertyName,
            Value = internalGroup.Id
        };

        privateInternalGroup.SetKey(internalGroup.Id);
        privateInternalGroup.GetEntry().ExtensionElements.Add(propertyId);
        privateInternalGroup.GetEntry().BatchData = new Google.GData.Client.GDataBatchEntryData
        {
            Id = internalGroup.Id,
            Type = Google.GData.Client.GDataBatchOperationType.Default
        };
        return privateInternalGroup;
    }
}
