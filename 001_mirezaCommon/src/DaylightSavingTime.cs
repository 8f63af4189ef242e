/*
 * A two-state on/off switch for daylight saving time.
 */
namespace mireza.Common {
  public enum DaylightSavingTime {
    Off,
    On
  }
}
