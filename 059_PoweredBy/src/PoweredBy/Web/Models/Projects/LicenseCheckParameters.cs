/*
 * Carries a license key, a domain, and a destination platform given as a plain integer rather than
 * an enum.
 */
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class LicenseCheckParameters
    {
        public LicenseCheckParameters()
        {
        }

        public string Key { get; set; }
        
        public string Domain { get; set; }

        public int DestinationPlatform { get; set; }

    }
}
