/*
 * Selects whether a Takeout migration covers mail or Drive.
 */
namespace mireza.Migration.Google.Takeout
{
  public enum GoogleTakeoutMigrationType
  {
    Mail,
    Drive
  }
}
