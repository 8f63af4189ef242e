/*
 * Outcome states of a run, each with a display label from its Description attribute.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.ComponentModel;

namespace mireza.Common {
  public enum ResultStatus {
    [Description("None")]
    None,

    [Description("Stopped")]
    Stopped,

    [Description("Success")]
    Success,

    /// <summary>
    /// Shown as "Warning" even though the member name is NonFatalErrors.
    /// </summary>
    [Description("Warning")]
    NonFatalErrors,

    [Description("Failed")]
    Failed,
  }
}
