/*
 * Declares two empty classes that derive from ReportingLayoutCategoryAttribute and
 * ConfigurationAttribute. They add no members, so all of their behavior comes from those base
 * types.
 */
namespace mireza.Migration.Core
{
    public class OracleCommunicationsCategory : ReportingLayoutCategoryAttribute
    {
        #region Public Constructors

        public OracleCommunicationsCategory()
        {
        }

        #endregion
    }

    /// <summary>
    /// Configuration Attribute used for Oracle Communications Settings
    /// </summary>
    public class OracleCommunicationsSettingAttribute : ConfigurationAttribute
    {
        #region Public Constructors

        public OracleCommunicationsSettingAttribute()
        {
        }

        #endregion
    }
}
