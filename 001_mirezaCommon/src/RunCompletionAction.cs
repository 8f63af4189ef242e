/*
 * Choice between continuing and stopping after a run completes.
 */
using System.ComponentModel;

namespace mireza.Common {
  public enum RunCompletionAction {
    [Description("Continue")]
    Continue,

    [Description("Stop")]
    Stop
  }
}
