/*
 * Empty subclass of ReportingLayoutCategoryAttribute that adds no members or behaviour.
 */
using NLog;

namespace mireza.Migration.Core
{
    public class Exchange2003 : ReportingLayoutCategoryAttribute
    {
        #region Constructors

        public Exchange2003() { }
        #endregion Constructors
    }
}
