/*
 * Lists the Teams API licensing models, each with a display Description.
 */
using System.ComponentModel;

namespace mireza.Migration.Core.Enums
{
   public enum TeamsApiLicensingModelType
   {
      [Description(@"None")]
      None,
      [Description(@"Model A")]
      A,
      [Description(@"Model B")]
      B
   }
}
