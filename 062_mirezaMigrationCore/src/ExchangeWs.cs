/*
 * Empty subclass of ReportingLayoutCategoryAttribute with only a parameterless constructor.
 */
using NLog;

namespace mireza.Migration.Core
{
    public class ExchangeWs : ReportingLayoutCategoryAttribute
    {
        #region Constructors

        public ExchangeWs() { }
        #endregion Constructors
    }
}
