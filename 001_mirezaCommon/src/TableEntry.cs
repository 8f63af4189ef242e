namespace mireza.Common
{
	/// <summary>
	/// Plain record pairing a table id with its size.
	/// </summary>
	public class TableEntry
	{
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
