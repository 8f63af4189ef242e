/*
 * Navigation entries known to the web view models.
 */
namespace PoweredBy.Web.Models.ViewModels
{
	public enum NavigationItem
	{
		MigrationPlatform,
		Configuration,
		ControlsDemo
	}
}
