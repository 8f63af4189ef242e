/*
 * A two-option run condition: Allways or Never.
 */
using System.ComponentModel;

namespace mireza.Common {
  public enum SimpleRunCondition {
    [Description("Always")]
    Allways,

    [Description("Never")]
    Never
  }
}
