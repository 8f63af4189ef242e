/*
 * Mirrors the People API contact group types: unspecified, user and system.
 */
namespace mireza.Migration.Google.PeopleApi
{
  public enum PersonContactGroupTypes
  {
    GROUP_TYPE_UNSPECIFIED,
    USER_CONTACT_GROUP,
    SYSTEM_CONTACT_GROUP
  }
}
