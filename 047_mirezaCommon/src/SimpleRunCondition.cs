/*
 * Only Always or Never, each labelled by a Description attribute.
 */
using System.ComponentModel;

namespace mireza.Common
{
   public enum SimpleRunCondition
   {
      [Description("Always")]
      Allways,

      [Description("Never")]
      Never,

   }
}
