using System;

namespace mireza.Migration.Core.Attributes
{
    /// <summary>
    /// The icon of a migration platform (a member of MigrationPlatformExport or MigrationPlatformImport),
    /// read by the portal through AttributesHelper.ReadEnumAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlatformIconAttribute : Attribute
    {
        public PlatformIconAttribute(string iconUrl)
        {
            IconUrl = iconUrl;
        }

        public string IconUrl { get; }
    }

    /// <summary>
    /// The product group a migration platform is listed under in the portal's connection pages, with
    /// its display description and the route of its settings page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlatformGroupAttribute : Attribute
    {
        public PlatformGroupAttribute(string productGroup, string description, string platformRoute)
        {
            ProductGroup = productGroup;
            Description = description;
            PlatformRoute = platformRoute;
        }

        public string ProductGroup { get; }

        public string Description { get; }

        public string PlatformRoute { get; }

        /// <summary>The platform ids the portal's list item stands for (named argument; null: only its own).</summary>
        public int[] PlatformIds { get; set; }

        /// <summary>The place of the platform in its product group's list (named argument).</summary>
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// The description (a localisation key) of a user or batch type, read by the portal through
    /// AttributesHelper.ReadEnumAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UserTypeDescriptionAttribute : Attribute
    {
        public UserTypeDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
