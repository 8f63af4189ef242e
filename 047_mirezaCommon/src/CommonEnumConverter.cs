using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace mireza.Common
{
    /// <summary>
    /// Shows enum values in a property grid by their [Description] text (the member name where
    /// there is none) and reads either form back.
    /// </summary>
    public class CommonEnumConverter : EnumConverter
    {
        private readonly Type _enumType;

        public CommonEnumConverter(Type type) : base(type)
        {
            _enumType = Nullable.GetUnderlyingType(type) ?? type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && _enumType.IsInstanceOfType(value) && Enum.IsDefined(_enumType, value))
            {
                return EnumNameConverter.GetDescription(_enumType, value);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// A description or a member name, compared without regard to case.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (var field in _enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var description = field.GetFieldDescription(field.Name);
                    if (string.Equals(description, text, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase))
                    {
                        return field.GetValue(null);
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
