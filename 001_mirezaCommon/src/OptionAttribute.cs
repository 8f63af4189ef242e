/*
 * Attribute that attaches a usage text to whatever it marks.
 */
using System;

namespace mireza.Common
{
	public class OptionAttribute : Attribute
	{
		public OptionAttribute(string usage) {
			Usage = usage;
		}

		public string Usage { get; set; }
	}
}
