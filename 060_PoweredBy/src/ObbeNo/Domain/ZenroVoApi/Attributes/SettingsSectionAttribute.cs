/*
 * Ties a property to a named settings section, optionally limited to one source or destination
 * platform or pointed at a child property.
 */
namespace PoweredBy.Domain.ZenroVoApi.Attributes
{
    using System;
    using mireza.Migration.Core;

    /// <summary>
    /// AllowMultiple lets one property carry several sections, for example a default one together
    /// with platform-bound ones.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class SettingsSectionAttribute : Attribute
    {
        private string sectionName;
        private MigrationPlatformExport? source;
        private MigrationPlatformImport? destination;
        private bool isDefault;
        private string childProperty = string.Empty;

        /// <summary>
        /// Only the constructors that take no platform set IsDefault to true. The platform
        /// constructors leave it false, so IsDefault separates a general section from a
        /// platform-bound one.
        /// </summary>
        public SettingsSectionAttribute(string sectionName)
        {
            this.SectionName = sectionName;
            this.IsDefault = true;
        }

        /// <summary>
        /// Chains to the single-argument constructor, so IsDefault is true and Source and
        /// Destination stay null. Without this constructor, ChildProperty stays an empty string,
        /// not null.
        /// </summary>
        public SettingsSectionAttribute(string sectionName, string childProperty) : this(sectionName)
        {
            this.ChildProperty = childProperty;
        }

        /// <summary>
        /// Sets Source and leaves Destination null. The destination overload does the reverse, so
        /// no instance has both set.
        /// </summary>
        public SettingsSectionAttribute(string sectionName, MigrationPlatformExport source)
        {
            this.SectionName = sectionName;
            this.Source = source;
        }

        public SettingsSectionAttribute(string sectionName, MigrationPlatformImport destination)
        {
            this.SectionName = sectionName;
            this.Destination = destination;
        }
        
        public string SectionName
        {
            get { return this.sectionName; }
            private set { this.sectionName = value; }
        }
        
        public MigrationPlatformExport? Source
        {
            get { return this.source; }
            private set { this.source = value; }
        }

        public MigrationPlatformImport? Destination
        {
            get { return this.destination; }
            private set { this.destination = value; }
        }

        public bool IsDefault
        {
            get { return this.isDefault; }
            private set { this.isDefault = value; }
        }

        public string ChildProperty
        {
            get { return this.childProperty; }
            private set { this.childProperty = value; }
        }
    }
}
