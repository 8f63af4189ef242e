/*
 * Time intervals from Never to TwoWeeks, each with a display label.
 */
using System.ComponentModel;

namespace mireza.Common {
  public enum TimePeriod {
    /// <summary>
    /// Never is the first member, so it has the implicit value 0. The later members rise in length
    /// from 1 (OneHour) to 13 (TwoWeeks). These numbers are positions, not hours.
    /// </summary>
    [Description("Never")]
    Never,

    [Description("One Hour")]
    OneHour,

    [Description("Two Hours")]
    TwoHours,

    [Description("Four Hours")]
    FourHours,

    [Description("Six Hours")]
    SixHours,

    [Description("Eight Hours")]
    EightHours,

    [Description("Ten Hours")]
    TenHours,

    [Description("Twelve Hours")]
    TwelveHours,

    [Description("Eighteen Hours")]
    EighteenHours,

    [Description("One Day")]
    OneDay,

    [Description("Two Days")]
    TwoDays,

    [Description("Four Days")]
    FourDays,

    [Description("One Week")]
    OneWeek,

    [Description("Two Weeks")]
    TwoWeeks
  }
}
