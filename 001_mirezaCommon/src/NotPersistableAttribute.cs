/*
 * Marker attribute with no members; only whether it is present on something carries meaning.
 */
using System;

namespace mireza.Common
{
	public class NotPersistableAttribute : Attribute
	{
	}
}
