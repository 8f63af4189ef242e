using System.Globalization;
using System.Resources;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Accessor of the portal's "PoweredBy.Web.Resources" table: the titles of the project table's
    /// columns, which the browser sends back as the sort column. A culture or a build without the
    /// table gives the English title. Declared in the controllers' namespace so that it is the
    /// Resources ProjectsController reads (not the engine's mireza.Migration.Core.Resources).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        private static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("PoweredBy.Web.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        private static string Get(string name, string english)
        {
            try
            {
                return ResourceManager.GetString(name, Culture) ?? english;
            }
            catch (MissingManifestResourceException)
            {
                return english;
            }
        }

        public static string Source => Get(nameof(Source), "Source");

        public static string UpdatedOn => Get(nameof(UpdatedOn), "Updated on");

        public static string LastExecuted => Get(nameof(LastExecuted), "Last executed");

        public static string CreatedOn => Get(nameof(CreatedOn), "Created on");

        public static string Id => Get(nameof(Id), "Id");

        public static string Status => Get(nameof(Status), "Status");
    }
}
