/*
 * Three size levels whose underlying values run 0, 1, 2 in order.
 */
namespace PoweredBy.DataAccess.DbManager.Postgre
{
	public enum PostgreDbSize
	{
		Small,
		Medium,
		Large
	}
}
