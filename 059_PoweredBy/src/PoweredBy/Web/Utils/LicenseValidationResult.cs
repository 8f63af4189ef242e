/*
 * Plain data holder pairing a LicenseStatus with a message string, with no logic.
 */
using System.Web;
using PoweredBy.Domain.License;

namespace PoweredBy.Web.Utils
{
    public class LicenseValidationResult
    {
        public LicenseValidationResult()
        {
        }

        public LicenseStatus Status { get; set; }

        public string Message { get; set; }
    }
}
