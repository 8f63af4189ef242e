/*
 * Adds nothing to ConfigurationAttribute; only its own type sets it apart.
 */
using mireza.Common;

namespace mireza.Migration.Core
{

    public class GMailSettingAttribute : ConfigurationAttribute
    {
        public GMailSettingAttribute() : base()
        {
        }
    }


}
