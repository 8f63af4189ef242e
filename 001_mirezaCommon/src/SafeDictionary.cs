/*
 * Dictionary whose indexer reads a missing key as default(K). It hides rather than overrides, so
 * this holds only through SafeDictionary-typed references.
 */
using System.Collections.Generic;

namespace mireza.Common
{
	public class SafeDictionary<T, K> : Dictionary<T,K>
	{
		public new K this[ T key ]
		{
			get
			{
				if( ContainsKey( key ) )
					return base[key];
				else
					return default( K );
			}
			set
			{
				base[ key ] = value;
			}
		}
	}
}
