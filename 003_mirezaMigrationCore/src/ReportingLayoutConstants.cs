/*
 * Attributes and names used to lay settings out in reports. ReportingLayoutAttribute carries a
 * display name, a category, an optional sub-category and a sort order.
 * ReportingLayoutCategoryAttribute is an empty base for category marker types.
 * ReportingLayoutConstants holds section titles and a helper that wraps a title in bold markup.
 */
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// All four values are fixed at construction and exposed only through read-only properties, so
    /// an applied attribute cannot be changed later.
    /// </summary>
    public class ReportingLayoutAttribute : Attribute
    {
        private readonly string name;
        private readonly string category;
        private readonly string subCategory;
        private readonly float order;

        /// <summary>
        /// This overload leaves subCategory null. Order defaults to 0 and, being a float, can take
        /// fractional values such as 1.5.
        /// </summary>
        public ReportingLayoutAttribute(string name, string category, float order = 0)
        {
            this.name = name;
            this.category = category;
            this.order = order;
        }

        public ReportingLayoutAttribute(string name, string category, string subCategory, float order = 0)
        {
            this.name = name;
            this.category = category;
            this.subCategory = subCategory;
            this.order = order;
        }

        public float Order
        {
            get
            {
                return order;
            }
        }

        public string SubCategory
        {
            get
            {
                return subCategory;
            }
        }

        public string Category
        {
            get
            {
                return category;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }
    }

    /// <summary>
    /// It carries no data, so subclasses such as Scalix and SharePoint act only through their type.
    /// </summary>
    public class ReportingLayoutCategoryAttribute : Attribute
    {

    }

    // ReSharper disable once InconsistentNaming
    public static class ReportingLayoutConstants
    {
        /// <summary>
        /// Plain display strings for report sections, used as they are with no formatting.
        /// </summary>
        public const string GeneralSettings = "General Settings";
        public const string ProxySettings = "Proxy Settings";
        public const string SourcePlatformServerSettings = "Source Platform Server Settings";
        public const string DestPlatformServerSettings = "Destination Platform Server Settings";
        public const string Database = "Database";
        public const string CalendarOptions = "Calendar Options";
        public const string ContactOptions = "Contact Options";
        public const string DateRanges = "Date Ranges";
        public const string DocumentOptionsEmailAttachments = "Document Options - Email Attachments";
        public const string AddressReplacements = "Address Replacements";
        public const string DomainReplacementTypes = "Domain Replacement Types";
        public const string EmailOptions = "Email Options";
        public const string DocumentOptions = "Document Options";
        public const string TorletraOptions = "Torletra Options";
        public const string OtherOptions = "Other Options";
        public const string NotificationSettings = "Notification Settings";
        public const string OutputOptions = "Output Options";
        public const string ReportsCustomisation = "Reports Customisation";
        public const string Reports = "Reports";
        public const string SourcePlatformMigrationSettings = "Source Platform Migration Settings";
        public const string DestPlatformMigrationSettings = "Destination Platform Migration Settings";

        /// <summary>
        /// The name is inserted verbatim between &lt;b&gt; tags. For example, "Proxy Settings"
        /// becomes "&lt;b&gt;Proxy Settings&lt;/b&gt;", and a null name gives
        /// "&lt;b&gt;&lt;/b&gt;".
        /// </summary>
        public static string WrapSectionNameForReportFormat(string sectionName)
        {
            return $"<b>{sectionName}</b>";
        }
    }
}
