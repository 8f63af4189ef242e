using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;


namespace PoweredBy.BA.Helpers;

/// <summary>
/// A custom converter that parses the incoming parameter and determines if
/// it matches the incoming value.  This allows us to handle things like radio
/// buttons.
/// </summary>
[ValueConversion(typeof(Enum), typeof(bool))]
public class ValueToBoolConverter : IValueConverter
{
    /// <summary>
    /// A null bound value throws here. Equals compares by type, so an enum value and a string
    /// parameter never match.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value.Equals(parameter);

    /// <summary>
    /// Unchecking returns Binding.DoNothing, so the source keeps the value set by the option that
    /// is checked.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value.Equals(true) ? parameter : Binding.DoNothing;
}
