using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace mireza.Common
{
    /// <summary>
    /// Name converter which is predominately aimed at converting enum types into a friendly Title for display in a GUI (typically DataGrid)
    /// If the enum does not have a 'Description' attribute then the Enum Name will be returned...
    /// </summary>
    public class EnumNameConverter
    {
        public static string GetDescription(Type type, object value)
        {
            // A null value gives an empty string so grid cells bound to optional enums stay blank.
            if (value == null)
                return string.Empty;

            // The name is resolved from the value first, so a value matching no member falls back
            // to its plain string form.
            var name = Enum.GetName(type, value);
            if (name == null)
                return value.ToString();
            var field = type.GetField(name);

            return field.GetFieldDescription(value.ToString());
        }
    }
}
