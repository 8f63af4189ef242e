/// <summary>
/// Paged contact list: the entry items plus a totalResults count kept as text.
/// </summary>
internal sealed class ContactsResponse
{
    public AddressBookItem[] entry { get; set; }

    public string totalResults { get; set; }
}
