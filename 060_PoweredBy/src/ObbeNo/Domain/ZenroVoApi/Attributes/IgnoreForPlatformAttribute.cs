/*
 * Marks a property with the source and destination platforms for which it is to be ignored. The
 * Ignore overloads report whether a given platform appears in the matching list. The constructors
 * take one source, one destination, one of each, or a mixed params array.
 */
namespace PoweredBy.Domain.ZenroVoApi.Attributes
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// AllowMultiple is false, so a property carries at most one instance, and the params
    /// constructor is how several platforms are listed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class IgnoreForPlatformAttribute : Attribute
    {
        private List<mireza.Migration.Core.MigrationPlatformExport> sourcePlatforms = new List<mireza.Migration.Core.MigrationPlatformExport>();
        private List<mireza.Migration.Core.MigrationPlatformImport> destinationPlatforms = new List<mireza.Migration.Core.MigrationPlatformImport>();

        public IgnoreForPlatformAttribute(mireza.Migration.Core.MigrationPlatformExport source )
        {
            this.SourcePlatforms.Add(source);
        }

        public IgnoreForPlatformAttribute(mireza.Migration.Core.MigrationPlatformImport destination)
        {
            this.DestinationPlatforms.Add(destination);
        }

        public IgnoreForPlatformAttribute(mireza.Migration.Core.MigrationPlatformExport source, mireza.Migration.Core.MigrationPlatformImport destination)
        {
            this.SourcePlatforms.Add(source);
            this.DestinationPlatforms.Add(destination);
        }

        /// <summary>
        /// Each element is sorted by its runtime type: export values go to SourcePlatforms, import
        /// values go to DestinationPlatforms, and anything else, including null, is dropped without
        /// error. For example, an export value, an import value and the string "x" give one source,
        /// one destination and nothing for the string.
        /// </summary>
        public IgnoreForPlatformAttribute(params object[] platforms)
        {
            foreach (var platform in platforms)
            {
                if (platform is mireza.Migration.Core.MigrationPlatformExport exportPlatform)
                {
                    this.SourcePlatforms.Add(exportPlatform);
                }
                else if (platform is mireza.Migration.Core.MigrationPlatformImport importPlatform)
                {
                    this.DestinationPlatforms.Add(importPlatform);
                }
            }
        }

        public List<mireza.Migration.Core.MigrationPlatformExport> SourcePlatforms
        {
            get { return this.sourcePlatforms; }
            private set { this.sourcePlatforms = value; }
        }

        public List<mireza.Migration.Core.MigrationPlatformImport> DestinationPlatforms
        {
            get { return this.destinationPlatforms; }
            private set { this.destinationPlatforms = value; }
        }

        /// <summary>
        /// Checks only the source list, so a platform that is listed only as a destination does not
        /// make this return true. Duplicate entries do no harm.
        /// </summary>
        public bool Ignore(mireza.Migration.Core.MigrationPlatformExport platform)
        {
            return this.SourcePlatforms.Contains(platform);
        }
        /// <summary>
        /// Checks only the destination list.
        /// </summary>
        public bool Ignore(mireza.Migration.Core.MigrationPlatformImport platform)
        {
            return this.DestinationPlatforms.Contains(platform);
        }
    }
}
