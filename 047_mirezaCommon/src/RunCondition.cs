/*
 * Five run conditions, from success-only through failure to always or never, each labelled by a
 * Description attribute.
 */
using System.ComponentModel;

namespace mireza.Common
{
   public enum RunCondition
   {
      [Description("On Success")]
      Success ,

      [Description("On Success or Warning")]
      SuccessOrWarning,

      [Description("On Failure")]
      Failure,

      [Description("Always")]
      Allways,

      [Description("Never")]
      Never,

   }
}
