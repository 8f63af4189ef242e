/*
 * Carries a single flag telling whether a newer application version is available.
 */
namespace PoweredBy.Web.Models.Projects
{
    public class ApplicationInfoModel
    {
        public ApplicationInfoModel() { }

        public bool IsNewVersionAvailable { get; set; }
    }
}
