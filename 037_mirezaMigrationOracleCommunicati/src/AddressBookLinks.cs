/// <summary>
/// Body of the request for the vCards of a contacts page: the contact uris under "addressbook".
/// Lower-case names match the JSON fields of the request.
/// </summary>
internal sealed class AddressBookLinks
{
    public ContactLink[] addressbook { get; set; }
}

/// <summary>
/// One contact uri in an AddressBookLinks request.
/// </summary>
internal sealed class ContactLink
{
    public string uri { get; set; }
}
