/*
 * Holds a folder's display name and container class as plain values, so folder validation can run
 * without a live PST folder.
 */
namespace mireza.Migration.Pst
{
	public class PstFolder
	{
		private string name;
		private string folderClass;

		public PstFolder(string folderName, string folderClass)
		{
			this.Name = folderName;
			this.Class = folderClass;
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Class
		{
			get
			{
				return folderClass;
			}
			set
			{
				folderClass = value;
			}
		}
	}
}
