/*
 * Overrides GetDisplayString to return the string type text from the UI resources.
 */
namespace mireza.Common.UI;

public class StringTypeConverter : BaseTypeConverter
{
    public StringTypeConverter()
    {
    }

    public override string GetDisplayString()
    {
        return mireza.Common.UI.Common.UI.StringTypeConverter;
    }
}
