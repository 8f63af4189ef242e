using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.Helpers
{
	/// <summary>
	/// Provides connection name validation
	/// </summary>
	public interface IConnectionNameValidator
	{
		/// <summary>
		/// Determines if a connection with the provided name exists
		/// </summary>
		/// <param name="name">Name to search for</param>
		/// <param name="connectionType">Connection type export/import</param>
		bool ConnectionNameExistsForCustomerAndPlatformType(string name, PlatformConnectionType connectionType);
	}
}
