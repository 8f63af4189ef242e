using System.ComponentModel;
using System.Globalization;

namespace mireza.Common.UI
{
    /// <summary>
    /// Shows an edited property in the property grid as one fixed text, given by GetDisplayString,
    /// instead of the value itself; the value is edited through its form.
    /// </summary>
    public abstract class BaseTypeConverter : TypeConverter
    {
        public abstract string GetDisplayString();

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return GetDisplayString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
