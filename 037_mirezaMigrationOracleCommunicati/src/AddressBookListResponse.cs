/// <summary>
/// Body of the address book listing: the books under "addressbook". Lower-case to match the JSON
/// field name.
/// </summary>
internal sealed class AddressBookListResponse
{
    public AddressBookEntry[] addressbook { get; set; }
}
