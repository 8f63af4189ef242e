using System;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Localization
{
    /// <summary>
    /// The rest of ResourceLocalizationProvider: display text of enum members.
    /// </summary>
    public partial class ResourceLocalizationProvider
    {
        /// <summary>
        /// A member marked [Localization("Resource.Key")] gives that key's text; an unmarked member,
        /// or a value that names no member, gives its name.
        /// </summary>
        public string GetLocalizedEnumField(Enum enumValue)
        {
            if (enumValue == null)
            {
                return string.Empty;
            }

            var name = enumValue.ToString();
            System.Reflection.FieldInfo field = enumValue.GetType().GetField(name);
            if (field == null)
            {
                return name;
            }

            var attrs = field.GetCustomAttributes(typeof(LocalizationAttribute), false);
            if (attrs.Length == 0)
            {
                return name;
            }

            return Get(((LocalizationAttribute)attrs[0]).NameKey);
        }
    }
}
