/*
 * Overrides GetDisplayString to return the string-list type text from the UI resources.
 */
namespace mireza.Common.UI;

public class StringListTypeConverter : BaseTypeConverter
{
    public StringListTypeConverter()
    {
    }

    public override string GetDisplayString()
    {
        return mireza.Common.UI.Common.UI.StringListTypeConverter_TypeText;
    }
}
