namespace mireza.Migration.Google.PeopleApi
{
  /// <summary>
  /// The People API's "My Contacts" system group: its resource name and its name.
  /// </summary>
  public static class ContactsFields
  {
    public const string MyContactsGroupName = "myContacts";

    public const string MyContactsGroupResorceName = "contactGroups/" + MyContactsGroupName;
  }
}
