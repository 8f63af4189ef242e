/*
 * Empty ConfigurationAttribute subclass; only its type distinguishes it, and no members are added.
 */
using NLog;

namespace mireza.Migration.Core
{
    public class ExchangeWsSettingAttribute : ConfigurationAttribute
    {
        #region Constructors

        public ExchangeWsSettingAttribute() { }
        #endregion Constructors
    }
}
