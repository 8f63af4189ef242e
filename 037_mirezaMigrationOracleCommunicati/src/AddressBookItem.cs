/// <summary>
/// One contact of a contacts page: the uri its vCard is fetched by. Lower-case to match the JSON
/// field name.
/// </summary>
internal sealed class AddressBookItem
{
    public string uri { get; set; }
}
