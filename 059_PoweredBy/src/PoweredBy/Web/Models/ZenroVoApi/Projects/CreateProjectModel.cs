/*
 * Input for creating a project from a domain and a license key.
 */
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Web.Models.ZenroVoApi.Projects
{
    public class CreateProjectModel
    {
        /// <summary>
        /// Lowercase dotted names such as mail.example.com pass, while a single label or a label
        /// with an edge hyphen fails.
        /// </summary>
        [Required]
        [RegularExpression(@"^([a-z0-9]([-a-z0-9]*[a-z0-9])?\.)+([a-z0-9]([-a-z0-9]*[a-z0-9])?)$")]
        public string Domain { get; set; }

        [Required]
        public string LicenseKey { get; set; }
    }
}
