namespace mireza.Common
{
	/// <summary>
	/// Plain record pairing a table id with its size.
	/// </summary>
	public class TableEntry
	{
		/// <summary>The column that keys an entry to the user (mailbox) it belongs to.</summary>
		public const string DEFAULT_TABLE_NAME = "UserId";

		/// <summary>The key column, under that name.</summary>
		public static readonly TableColumn ColumnID = new TableColumn(DEFAULT_TABLE_NAME);

		private string id;
		private int size;

		public TableEntry()
		{
		}

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public int Size
		{
			get { return size; }
			set { size = value; }
		}
	}
}
