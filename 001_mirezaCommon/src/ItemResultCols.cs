using mireza.Common.Database;

namespace mireza.Common
{
	/// <summary>
	/// A column of a results table, by the name the database and the grids use.
	/// </summary>
	public class TableColumn
	{
		public TableColumn(string columnName)
		{
			ColumnName = columnName;
		}

		public string ColumnName { get; }
	}

	/// <summary>
	/// The columns of the item results table that the results grid shows and filters on.
	/// </summary>
	public static class ItemResultCols
	{
		public static readonly TableColumn Id = new TableColumn(DatabaseConstants.Id);
		public static readonly TableColumn Code = new TableColumn(DatabaseConstants.Code);
		public static readonly TableColumn SourceType = new TableColumn("SourceType");
	}

	/// <summary>
	/// The item kinds a results row names in its SourceType column.
	/// </summary>
	public enum TableTypes
	{
		CMover_MailItem,
		CMover_CalendarItem,
		CMover_ContactItem,
		CMover_TaskItem,
		CMover_FolderItem,
		CMover_MailboxItem
	}
}
