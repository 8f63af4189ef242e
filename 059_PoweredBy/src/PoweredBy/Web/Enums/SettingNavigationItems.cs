namespace PoweredBy.Web.Enums
{
	/// <summary>
	/// Sections of the settings page, addressed by number in the page's URL fragment ("#n") when a
	/// controller sends the browser back to one of them.
	/// </summary>
	public enum SettingNavigationItems
	{
		MicrosoftDirectMigration = 0
	}
}
