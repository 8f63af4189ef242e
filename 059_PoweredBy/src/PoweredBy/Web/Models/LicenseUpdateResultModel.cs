/*
 * Returns the refreshed license details together with a message about the update.
 */
namespace PoweredBy.Web.Models
{
    public class LicenseUpdateResultModel
    {
        public LicenseInfoModel LicenseInfo { get; set; }
        public string Message { get; set; }
    }
}
