/// <summary>
/// String fields of one address book; RestResponseWrapper sets only uri and displayname.
/// </summary>
internal sealed class AddressBookEntry
{
    public string uri { get; set; }

    public string lastmodified { get; set; }

    public string displayname { get; set; }

    public string type { get; set; }

    public string minsearchcharacters { get; set; }
}
