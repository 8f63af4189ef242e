/*
 * Holds fixed label strings for contact entries, such as Personal Web Site, Assistant Email,
 * Anniversary and Spouse.
 */
namespace mireza.Migration.Google.PeopleApi
{
  public static class PersonContactConstants
  {
    public const string PERSONALWEBSITE = "Personal Web Site";

    public const string WORKWEBSITE = "Work Web Site";

    public const string ASSISTANT = "Assistant";

    public const string ASSISTANT_EMAIL = "Assistant Email";

    public const string ANNIVERSARY = "Anniversary";

    public const string OTHER = "Other";

    public const string SPOUSE = "Spouse";

    public const string MANAGER = "Manager";
  }
}
