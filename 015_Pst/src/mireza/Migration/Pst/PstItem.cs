/*
 * Carries an item's message class and hidden and system flags as plain values, so the item filter
 * in PstMigrationHelper can run without a live PST item.
 */
namespace mireza.Migration.Pst
{
	public class PstItem
	{
		private bool isHidden;
		private bool isSystem;
		private string itemClass;

		public PstItem(string itemClass, bool isHidden, bool isSystem)
		{
			this.Class = itemClass;
			this.IsHidden = isHidden;
			this.IsSystem = isSystem;
		}

		public bool IsHidden
		{
			get
			{
				return isHidden;
			}
			set
			{
				isHidden = value;
			}
		}

		public bool IsSystem
		{
			get
			{
				return isSystem;
			}
			set
			{
				isSystem = value;
			}
		}

		public string Class
		{
			get
			{
				return itemClass;
			}
			set
			{
				itemClass = value;
			}
		}
	}
}
