/*
 * Empty ConfigurationAttribute subclass with only a parameterless constructor, adding no
 * behaviour.
 */
using NLog;

namespace mireza.Migration.Core
{
    public class ExchangeWsExportSettingAttribute : ConfigurationAttribute
    {
        #region Constructors

        public ExchangeWsExportSettingAttribute() { }
        #endregion Constructors
    }
}
