/*
 * Provides the base for connection detail models, plus two plain models for a searchable
 * connection dropdown. GetHash reflects over the runtime type's public properties and appends the
 * values marked IsHashed after the type name. It adds the Platform number for an Exchange export
 * or an Office365 import, then passes the string to StringUtil.SHA1. The dropdown models only
 * carry data through field-backed properties.
 */
using System.Collections.Generic;
using System.Text;

using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

using mireza.Migration.Core;
using mireza.Common;
using System;
using System.Reflection;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionsDetailsBase
    {
        #region Constructor

        public ConnectionsDetailsBase()
        {
        }

        #endregion
        public int Id { get; set; }
        public string BaseDomainName { get; set; }

        [LocalizedRequiredAttribute]
        [LocalizationAttribute("Configuration.Connection_Name", "Configuration.Connection_Name_Description")]
        public string Name { get; set; }
        /// <summary>
        /// Stored as an int and compared in IsNotExchange against MigrationPlatformExport or
        /// MigrationPlatformImport values cast to int, depending on ConnectionType.
        /// </summary>
        public int Platform { get; set; }
        public PlatformConnectionType ConnectionType { get; set; }
        public string Tags { get; set; }
        public PlatformConnectionStatus TestStatus { get; set; }
        [NotPersistable]
        public string GetHash()
        {
            var type = this.GetType();
            // Starting with the runtime type name keeps models of different classes apart even
            // when their hashed values match.
            StringBuilder builder = new StringBuilder(type.Name);
            var properties = type.GetProperties();
            foreach (PropertyInfo p in properties)
            {
                if (p.IsDefined(typeof(IsHashedAttribute)))
                {
                    // If a property had several IsHashed attributes, the last one read would
                    // decide case handling.
                    bool sensitiveCase = false;
                    foreach (var attr in p.GetCustomAttributes(true))
                    {
                        if (attr is IsHashedAttribute hashAttr)
                        {
                            sensitiveCase = hashAttr.IsCaseSensitive;
                        }
                    }

                    // Null values add nothing. Other values use ToString, so a port of 8080 adds
                    // "8080" and an enum adds its name, lowercased unless case-sensitive.
                    object o = p.GetValue(this);
                    if (o != null)
                    {
                        if (sensitiveCase)
                        {
                            builder.Append(o.ToString());
                        }
                        else
                        {
                            builder.Append(o.ToString().ToLower()); //if no attribute specified, lets make it not case sensitive
                        }

                    }
                }
            }

            // The Platform number is appended only for an EXPORT connection on Exchange or a
            // non-EXPORT connection on Office365. Such connections that differ only in Platform
            // therefore hash differently.
            if (!IsNotExchange())
            {
                builder.Append(this.Platform.ToString());
            }
            return StringUtil.SHA1(builder.ToString());
        }

        /// <summary>
        /// Returns false only in those two cases; any ConnectionType other than EXPORT is checked
        /// against the import enum.
        /// </summary>
        private bool IsNotExchange()
        {
            if (this.ConnectionType == PlatformConnectionType.EXPORT)
            {
                if (this.Platform != (int)MigrationPlatformExport.Exchange)
                {
                    return true;
                }
            }
            else if (this.Platform != (int)MigrationPlatformImport.Office365)
            {
                return true;
            }
            return false;
        }

    }

    public class SearchableConnectionDropdownListItemModel
    {
        private int id;
        private string name;
        private int platfomId;
        private string platformName;
        private string imageUrl;
        private string tags;

        public SearchableConnectionDropdownListItemModel()
        {
        }

        public int Id { get => id; set => id = value; }
        /// <summary>
        /// Domain reads and writes the field named name.
        /// </summary>
        public string Domain { get => name; set => name = value; }
        public int PlatformId { get => platfomId; set => platfomId = value; }
        public string PlatformName { get => platformName; set => platformName = value; }
        public string ImageUrl { get => imageUrl; set => imageUrl = value; }

        public string Tags { get => tags; set => tags = value; }
    }

    public class SearchableConnectionDropdownListModel
    {
        /// <summary>
        /// Both lists stay null until assigned, because the constructor creates neither.
        /// </summary>
        private List<SearchableConnectionDropdownListItemModel> sourceItems;
        private List<SearchableConnectionDropdownListItemModel> destinationItems;
        public SearchableConnectionDropdownListModel()
        {
        }

        public List<SearchableConnectionDropdownListItemModel> SourceItems { get => sourceItems; set => sourceItems = value; }
        public List<SearchableConnectionDropdownListItemModel> DestinationItems { get => destinationItems; set => destinationItems = value; }
    }
}
