/*
 * Attribute holding one SerializeAsType value, set by the constructor and exposed through AsType.
 */
using System;

namespace mireza.Common
{
	public class SerializeAsAttribute : Attribute
	{
		private SerializeAsType _asType;

		public SerializeAsType AsType
		{
			get
			{
				return this._asType;
			}
			set
			{
				this._asType = value;
			}
		}

		public SerializeAsAttribute(SerializeAsType asType)
		{
			this.AsType = asType;
		}
	}
}
