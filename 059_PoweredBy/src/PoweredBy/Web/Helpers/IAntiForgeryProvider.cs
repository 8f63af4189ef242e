/*
 * Contract with a single parameterless Validate call for anti-forgery checks.
 */
namespace PoweredBy.Web.Helpers
{
	public interface IAntiForgeryProvider
	{
		void Validate();
	}
}
