/*
 * Plain holder pairing a Windows time zone name and display name with an Olson id. Its properties
 * store whatever is assigned, with no checks or lookups.
 */
namespace mireza.Common
{
	public class TimeZoneDetail
	{
		private string windowsName;
		private string windowsDisplayName;
		private string olsonId;

		public TimeZoneDetail()
		{
		}

		public string WindowsName
		{
			get { return windowsName; }
			set { windowsName = value; }
		}

		public string WindowsDisplayName
		{
			get { return windowsDisplayName; }
			set { windowsDisplayName = value; }
		}

		public string OlsonId
		{
			get { return olsonId; }
			set { olsonId = value; }
		}
	}
}
