/*
 * Carries a configuration name, file path and migration phase as plain strings, plus a
 * CreateNewProject flag.
 */
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class UploadConfigurationModel
    {
        public UploadConfigurationModel() { }

        public string ConfigurationName { get; set; }
        public string ConfigurationFilePath { get; set; }
        public string MigrationPhase { get; set; }
        public bool CreateNewProject { get; set; }
    }
}
