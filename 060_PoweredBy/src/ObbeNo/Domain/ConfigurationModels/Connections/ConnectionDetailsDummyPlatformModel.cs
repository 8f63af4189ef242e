/*
 * Connection details type that adds no properties to ConnectionsDetailsBase.
 */
using System;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
	[Serializable]
	public class ConnectionDetailsDummyPlatformModel : ConnectionsDetailsBase
	{
		public ConnectionDetailsDummyPlatformModel() { }
	}
}
