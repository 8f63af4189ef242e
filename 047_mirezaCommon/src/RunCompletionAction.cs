/*
 * Continue or Stop, each value labelled by a Description attribute.
 */
using System.ComponentModel;

namespace mireza.Common
{
   public enum RunCompletionAction
   {
      [Description("Continue")]
      Continue,
      [Description("Stop")]
      Stop
   }
}
