namespace mireza.Migration.Google.PeopleApi
{
  /// <summary>
  /// The People API's system contact groups: their names (the ContactGroup.Name of a system group)
  /// and the fixed ids the migration gives them, so a system group has the same internal id for
  /// every user.
  /// </summary>
  public static class PersonContactGroupNames
  {
    public const string blocked = "blocked";
    public const string family = "family";
    public const string friends = "friends";
    public const string starred = "starred";

    public const string BLOCKED_CONTACT_GROUP = "BLOCKED_CONTACT_GROUP";
    public const string FAMILY_CONTACT_GROUP = "FAMILY_CONTACT_GROUP";
    public const string FRIENDS_CONTACT_GROUP = "FRIENDS_CONTACT_GROUP";
    public const string STARRED_CONTACT_GROUP = "STARRED_CONTACT_GROUP";
  }
}
