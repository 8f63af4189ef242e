namespace PoweredBy.Web.ZenroVoApi
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;
    using mireza.Common;
    using mireza.Migration.Core;
    using global::PoweredBy.Common.Enums;
    using global::PoweredBy.Localization.Attributes;

    public partial class ConfigurationSettingsResolver
    {
        /// <summary>
        /// One setting of a section as the API shows it, under its camel-case name: its value, or
        /// with <paramref name="generateHelp"/> a description of it (type, allowed names of an enum,
        /// whether it is required, its localized description and its current value). Settings hidden
        /// for the configuration's platforms are left out.
        /// </summary>
        private void AddSettings(IDictionary<string, object> settings, PropertyInfo property, object obj, Configuration configuration, SettingsType settingsType, bool generateHelp)
        {
            if (this.IsSettingPropertyIgnored(configuration, property))
            {
                return;
            }

            var name = property.Name.ToCamelCase();
            var value = property.GetValue(obj);

            if (!generateHelp)
            {
                settings[name] = value;
                return;
            }

            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var localization = this.ReadAttributes<LocalizationAttribute>(property).FirstOrDefault();
            var help = new Dictionary<string, object>
            {
                ["type"] = type.Name,
                ["required"] = this.ReadAttributes<RequiredAttribute>(property).Any(),
                ["value"] = value,
            };

            if (type.IsEnum)
            {
                help["values"] = Enum.GetNames(type);
            }

            if (localization != null)
            {
                help["description"] = this.localizationProvider.Get(localization.DescriptionKey ?? localization.NameKey);
            }

            settings[name] = help;
        }
    }
}
