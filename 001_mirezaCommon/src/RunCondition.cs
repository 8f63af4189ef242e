/*
 * Conditions for running something, each with a display label from its Description attribute.
 */
using System.ComponentModel;

namespace mireza.Common {
  public enum RunCondition {
    [Description("On Success")]
    Success,

    [Description("On Success or Warning")]
    SuccessOrWarning,

    [Description("On Failure")]
    Failure,

    /// <summary>
    /// The member is named Allways, while its label reads "Always".
    /// </summary>
    [Description("Always")]
    Allways,

    [Description("Never")]
    Never
  }
}
