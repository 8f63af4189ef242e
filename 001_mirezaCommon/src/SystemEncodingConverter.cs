/*
 * Lets a property editor offer the name of every encoding the runtime reports, as an exclusive
 * pick list. Names from Encoding.GetEncodings are deduplicated and sorted ignoring case, and only
 * these may be chosen.
 */
namespace mireza.Common
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;

	public class SystemEncodingConverter : TypeConverter
	{
		public SystemEncodingConverter()
		{
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return
				new StandardValuesCollection(
					Encoding.GetEncodings()
							.Select(s => s.Name)
							.Distinct()
							.OrderBy(s => s.ToLowerInvariant())
							.ToList());
		}
	}
}
