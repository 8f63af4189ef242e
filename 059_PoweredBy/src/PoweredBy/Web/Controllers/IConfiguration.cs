/*
 * Configuration section contract: self-validation plus full and summary view models.
 */
namespace PoweredBy.Web.Controllers
{
	public interface IConfiguration<out TViewModel>
	{
        void ValidateConfiguration();

		TViewModel GetModel();

        TViewModel GetSummaryModel();
	}
}
