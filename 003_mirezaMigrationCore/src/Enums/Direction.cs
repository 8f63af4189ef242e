/*
 * Says whether a migration step imports or exports.
 */
namespace mireza.Migration.Core.Enums
{
	public enum Direction
	{
		Import,
		Export
	}
}
