/*
 * Type converter that offers the short date patterns of all known cultures as a fixed drop-down
 * list, sorted and with each pattern listed once.
 */
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace mireza.Common
{
	public class ShortDateFormatStringConverter : TypeConverter
	{
		public ShortDateFormatStringConverter()
		{
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Many cultures share a pattern, and Distinct keeps one copy of each.
			return new TypeConverter.StandardValuesCollection((ICollection)CultureInfo.GetCultures(CultureTypes.AllCultures).Select<CultureInfo, string>((CultureInfo s) => s.DateTimeFormat.ShortDatePattern).Distinct<string>().OrderBy<string, string>((string s) => s).ToList<string>());
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Returning true limits the value to entries from the list.
			return true;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
}
