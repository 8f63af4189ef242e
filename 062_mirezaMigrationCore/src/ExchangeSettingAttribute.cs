/*
 * Empty subclass of ConfigurationAttribute; it adds no members beyond a parameterless constructor.
 */
using NLog;

namespace mireza.Migration.Core
{
    public class ExchangeSettingAttribute : ConfigurationAttribute
    {
        #region Constructors

        public ExchangeSettingAttribute() { }
        #endregion Constructors
    }
}
