/*
 * Attribute marking whether a member is a primary key, with optional duplicate-ignoring and
 * case-insensitive flags, both off by default.
 */
using System;

namespace mireza.Common
{
	public class PrimaryKeyAttribute : Attribute
	{
		public PrimaryKeyAttribute(bool primaryKey, bool ignoreDuplicates = false, bool caseInsensitive = false) {
			PrimaryKey = primaryKey;
			IgnoreDuplicates = ignoreDuplicates;
			CaseInsensitive = caseInsensitive;
		}

		public bool PrimaryKey { get; set; }

		public bool IgnoreDuplicates { get; set; }

		public bool CaseInsensitive { get; set; }
	}
}
