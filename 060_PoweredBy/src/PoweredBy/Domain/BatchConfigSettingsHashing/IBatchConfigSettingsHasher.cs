/*
 * Contract for reducing a migration Configuration to a single hash string.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.BatchConfigSettingsHashing
{
	public interface IBatchConfigSettingsHasher
	{
		public string ComputeHash(Configuration configuration);
	}
}
