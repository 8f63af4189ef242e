/*
 * An empty attribute with no members and no AttributeUsage, so it marks any target without
 * carrying data.
 */
namespace mireza.Migration.Core
{
    using System;

    /// <summary>
    /// Partial Migration Settings.
    /// </summary>
    public class PartialMigrationAttribute : Attribute
    {
        #region Public Constructors

        public PartialMigrationAttribute()
        {
        }

        #endregion
    }
}
