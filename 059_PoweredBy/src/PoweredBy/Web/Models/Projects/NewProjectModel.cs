/*
 * Carries a configuration name, a domain name and an integer destination platform for a new
 * project.
 */
namespace PoweredBy.Web.Models.Projects
{
    public class NewProjectModel
    {
        public NewProjectModel()
        {
        }
        public string ConfigurationName { get; set; }

        public string DomainName { get; set; }

        public int DestinationPlatform { get; set; }
    }
}
