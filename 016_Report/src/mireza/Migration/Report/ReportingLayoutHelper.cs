/*
 * Turns selected Configuration properties into display rows for reports by reflection. Each public
 * query walks the public properties of Configuration and keeps those whose
 * ReportingLayoutAttribute and other attributes pass its filters. It converts each kept value to
 * text through ToEntity and returns the rows sorted by the attribute's Order. GetItems filters by
 * a category plus a list of allowed attribute types, and the two platform methods map an export or
 * import platform to such a list.
 */
using mireza.Common;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace mireza.Migration.Report
{
    /// <summary>
    /// One report row: the label comes from the attribute's Name, the property value is rendered as
    /// text, and the sort key comes from the attribute's Order.
    /// </summary>
    public class ReportingLayoutEntity
    {
        public string DisplayName { get; set; }
        public string Value { get; set; }
        public float Order { get; set; }
    }

    public static class ReportingLayoutHelper
    {

        /// <summary>
        /// Returns all the items with the given category name...
        /// </summary>
        public static IOrderedEnumerable<ReportingLayoutEntity> GetItems(Configuration configuration, string categoryName,List<Type> allowedAttributes)
        {
            // A null list becomes a new empty one. In both cases GlobalSettingAttribute is
            // appended, so a list passed in by the caller is changed and gains one more entry on
            // every call, which the Contains check treats the same as a single entry.
            if (allowedAttributes == null) allowedAttributes = new List<Type>();
            allowedAttributes.Add(typeof(GlobalSettingAttribute));
            List<ReportingLayoutEntity> results = new List<ReportingLayoutEntity>();
            // Rows with equal Order keep the order in which GetProperties yields them, because
            // OrderBy is stable.
            foreach (PropertyInfo propertyInfo in typeof(Configuration).GetProperties().Where(propInfo => Attribute.IsDefined(propInfo, typeof(ReportingLayoutAttribute))))
            {
                // A property is dropped when it carries an attribute deriving from
                // ConfigurationAttribute or ReportingLayoutCategoryAttribute whose type is not in
                // allowedAttributes; a property with no such attribute always passes.
                if(IsConfigCategoryNotAccountedFor(propertyInfo,allowedAttributes))
                {
                    continue;
                }
                object attr = propertyInfo.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).FirstOrDefault();

                // When several ReportingLayoutAttributes are present, only the first is read, and
                // its Category must equal categoryName.
                if (attr != null && (attr as ReportingLayoutAttribute).Category == categoryName)
                {
                    results.Add(ToEntity(configuration, propertyInfo, attr as ReportingLayoutAttribute));
                }
            }

            // Sorting waits until the caller enumerates, but every value was already read above,
            // so later changes to configuration do not show in the rows.
            return results.OrderBy(ret => ret.Order);
        }

        private static bool IsConfigCategoryNotAccountedFor(PropertyInfo info)
        {
            // With an empty allowed list, any attribute deriving from either base type marks the
            // property as not accounted for.
            return IsConfigCategoryNotAccountedFor(info, new List<Type>());
        }

        private static bool IsConfigCategoryNotAccountedFor(PropertyInfo info, List<Type> allowed)
        {
            var toBeAllowenAttributes = allowed;
            // IsSubclassOf excludes the base types themselves, and Contains matches exact types
            // only. For example, attributes A and B that both derive from ConfigurationAttribute,
            // with only A allowed, give true because of B.
            return info.GetCustomAttributes(true).Any(pai => (pai.GetType().IsSubclassOf(typeof(ConfigurationAttribute)) || pai.GetType().IsSubclassOf(typeof(ReportingLayoutCategoryAttribute))) && !toBeAllowenAttributes.Contains(pai.GetType()));
        }

        public static IOrderedEnumerable<ReportingLayoutEntity> GetItemsWithAttributeAndReportingLayoutCategory(Configuration configuration, 
            Type attributeToBeThere,
            Type reportingLayoutCategory)
        {
            List<ReportingLayoutEntity> results = new List<ReportingLayoutEntity>();
            // There is no category name and no exclusion check here. A property needs
            // attributeToBeThere, a ReportingLayoutAttribute, and an attribute whose exact type is
            // reportingLayoutCategory.
            foreach (PropertyInfo propertyInfo in typeof(Configuration).GetProperties().Where(propInfo => Attribute.IsDefined(propInfo, attributeToBeThere)))
            {
                object attr = propertyInfo.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).FirstOrDefault();

                if (attr != null)
                {
                    var attributes = propertyInfo.GetCustomAttributes(true);
                    // The comparison is by exact type, so an attribute derived from
                    // reportingLayoutCategory does not match.
                    if (attributes.FirstOrDefault(a => a.GetType() == reportingLayoutCategory) != null)
                    {
                        results.Add(ToEntity(configuration, propertyInfo, attr as ReportingLayoutAttribute));
                    }
                }
            }

            return results.OrderBy(ret => ret.Order);
        }

        /// <param name="shouldBeOnPropertyToo">Attribute that should be on the property for the result to be returned..</param>
        public static IOrderedEnumerable<ReportingLayoutEntity> GetAttributesForCategory(Configuration configuration, string category, Type shouldBeOnPropertyToo=null)
        {
            List<ReportingLayoutEntity> results = new List<ReportingLayoutEntity>();

            foreach (PropertyInfo propertyInfo in typeof(Configuration).GetProperties().Where(propInfo => Attribute.IsDefined(propInfo, typeof(ReportingLayoutAttribute))))
            {
                object attr = propertyInfo.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).First();

                if (attr is ReportingLayoutAttribute)
                {
                    if (shouldBeOnPropertyToo != null)
                    {
                        // A null shouldBeOnPropertyToo skips this test; otherwise a property
                        // without that attribute is left out before its category is compared.
                        if (!Attribute.IsDefined(propertyInfo, shouldBeOnPropertyToo))
                            continue;
                    }

                    var attrTyp = attr as ReportingLayoutAttribute;
                    // No allowed-type exclusion applies here: only the category and the optional
                    // extra attribute decide.
                    if (attrTyp.Category == category)
                    {
                        results.Add(
                            ToEntity(configuration, propertyInfo, attrTyp));
                    }
                }
            }

            return results.OrderBy(ret => ret.Order);
        }

        private static ReportingLayoutEntity ToEntity(Configuration configuration, PropertyInfo info, ReportingLayoutAttribute attr)
        {
            string val = null;
            // Enum properties show the description from EnumNameConverter. A nullable enum is not
            // a subclass of Enum, so it falls to the last branch and prints the member name, or an
            // empty string when it is null.
            if(info.PropertyType.IsSubclassOf(typeof(Enum)))
            {
                val = EnumNameConverter.GetDescription(info.PropertyType, info.GetValue(configuration,null));
            }
            else if(info.PropertyType== typeof(List<string>))
            {
                // Only exactly List<string> or List<NameValueStringPair> are joined by
                // StringUtil.GetListString; any other collection reaches the last branch, where
                // ToString gives the type name, not the items.
                var tmp=info.GetValue(configuration, null) as List<string>;
                val = StringUtil.GetListString(tmp);
            }
            else if (info.PropertyType == typeof(List<NameValueStringPair>))
            {
                var tmp = info.GetValue(configuration, null) as List<NameValueStringPair>;
                val = StringUtil.GetListString(tmp);
            }
            else
            {
                var o = info.GetValue(configuration, null);
                // A null value becomes an empty string, so Value is not null on this path.
                val = o!=null? o.ToString():string.Empty;
            }

            return new ReportingLayoutEntity
            {
                DisplayName = attr.Name,
                Value = val,
                Order = attr.Order
            };
        }

        /// <summary>
        /// Same as GetAttributesForCategory, but the attribute's SubCategory must also equal
        /// subCategory, so both must match.
        /// </summary>
        public static IOrderedEnumerable<ReportingLayoutEntity> GetAttributesForCategoryAndSubCategory(Configuration configuration, string category, string subCategory, Type shouldBeOnPropertyToo = null)
        {
            List<ReportingLayoutEntity> results = new List<ReportingLayoutEntity>();

            foreach (PropertyInfo propertyInfo in typeof(Configuration).GetProperties().Where(propInfo => Attribute.IsDefined(propInfo, typeof(ReportingLayoutAttribute))))
            {
                object attr = propertyInfo.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).First();

                if (attr is ReportingLayoutAttribute)
                {
                    if (shouldBeOnPropertyToo != null)
                    {
                        if (!Attribute.IsDefined(propertyInfo, shouldBeOnPropertyToo))
                            continue;
                    }

                    var attrTyp = attr as ReportingLayoutAttribute;
                    if (attrTyp.Category == category && attrTyp.SubCategory == subCategory)
                    {
                        results.Add(
                            ToEntity(configuration, propertyInfo, attrTyp));
                    }
                }
            }

            return results.OrderBy(ret => ret.Order);
        }

        /// <summary>
        /// Each call builds a new list, so GetItems appending GlobalSettingAttribute to a returned
        /// list does not affect later calls.
        /// </summary>
        public static List<Type> GetAttributesForExportPlatform(MigrationPlatformExport migrationPlatform)
        {
            // The first switch handles the GroupWise versions and Notes. Its default asks
            // PlatformVersionHelper about Exchange WS before falling through to the second switch.
            switch (migrationPlatform)
            {
                case MigrationPlatformExport.Gw7_0:
                case MigrationPlatformExport.Gw7_5:
                case MigrationPlatformExport.Gw8_0:
                case MigrationPlatformExport.Gw8_5:
                case MigrationPlatformExport.Gw2012:
                    return new List<Type> { typeof(GroupWiseSettingAttribute),typeof(GroupWise) };
                case MigrationPlatformExport.Notes8_0:
                    return new List<Type> { typeof(NotesSettingAttribute), typeof(LotusNotes) };
                default:
                    // This check runs before the second switch, so any platform it accepts gets
                    // the Exchange WS types.
                    if(PlatformVersionHelper.IsExchangeWSExportPlatform(migrationPlatform))
                    {
                        return new List<Type> { typeof(ExchangeWsExportSettingAttribute), typeof(ExchangeWs) };
                    }
                    break;
            }
            switch (migrationPlatform)
            {
                case MigrationPlatformExport.Scalix11_4:
                    return new List<Type> { typeof(ScalixSettingAttribute), typeof(Scalix) };
                case MigrationPlatformExport.Zimbra8:
                    return new List<Type> { typeof(ZimbraSettingAttribute), typeof(Zimbra) };
                case MigrationPlatformExport.IMAP:
                    return new List<Type> { typeof(ImapSettingAttribute), typeof(ImapCategory) };
                case MigrationPlatformExport.FileSystemExport:
                    return new List<Type> { typeof(FileSystemSettingAttribute), typeof(FileSystem) };
                case MigrationPlatformExport.Dropbox:
                    return new List<Type> { typeof(DropboxExportSettingAttribute), typeof(Dropbox) };
                case MigrationPlatformExport.Box:
                    return new List<Type> { typeof(BoxExportSettingAttribute), typeof(Box) };
                case MigrationPlatformExport.PstExport:
                    return new List<Type> { typeof(Pst) };
                case MigrationPlatformExport.MailArchive:
                    return new List<Type> { typeof(MailArchive) };
                case MigrationPlatformExport.SharePointWS2003:
                case MigrationPlatformExport.SharePointWS2007:
                case MigrationPlatformExport.SharePointWS2010:
                case MigrationPlatformExport.SharePointWS2013:
                    return new List<Type> { typeof(SharePointOnPremiseExportSettingAttribute), typeof(SharePoint) };
                case MigrationPlatformExport.GoogleApps:
                    return new List<Type> { typeof(GoogleExportSettingAttribute), typeof(GoogleApps), typeof(GMailSettingAttribute) };
                case MigrationPlatformExport.ConsumerGmail:
                    return new List<Type> { typeof(ConsumerGmailSettingAttribute) };
                case MigrationPlatformExport.ConsumerOutlook:
                    return new List<Type> { typeof(ConsumerOutlookSettingAttribute) };
                case MigrationPlatformExport.ConsumerYahoo:
                    return new List<Type> { typeof(ConsumerYahooSettingAttribute) };
                case MigrationPlatformExport.GoogleVaultExport:
                    return new List<Type> { typeof(GoogleExportSettingAttribute), typeof(GMailSettingAttribute), typeof(GoogleVaultSettingAttribute),typeof(GoogleVaultArchive) };
                default:
                    // A platform matched by neither switch nor the Exchange check ends here, with
                    // the enum name as the exception message.
                    throw new ArgumentException(migrationPlatform.ToString());
            }
        }

        public static List<Type> GetAttributesForImportPlatform(MigrationPlatformImport migrationPlatformImport)
        {
            // The checks run in the order Google, Exchange WS, Dropbox, and the first match
            // decides; any other import platform throws with its name as the message.
            if (PlatformVersionHelper.IsGoogleImportPlatform(migrationPlatformImport))
            {
                return new List<Type> { typeof(GoogleApps), typeof(GMailSettingAttribute) };
            }
            else if (PlatformVersionHelper.IsExchangeWSImportPlatform(migrationPlatformImport))
            {
                return new List<Type> { typeof(ExchangeWsSettingAttribute), typeof(ExchangeWs) };
            }
            else if (PlatformVersionHelper.IsDropboxImport(migrationPlatformImport))
            {
                return new List<Type> { typeof(DropboxImportSettingAttribute), typeof(Dropbox) };
            }

            throw new ArgumentException(migrationPlatformImport.ToString());
        }
    }
}
