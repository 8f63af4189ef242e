/*
 * Input model for adding a migration item. Data annotations mark the export and import types and
 * names as required. The remaining strings and flags are optional and are not validated by this
 * model.
 */
using mireza.Migration.Core;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations
{
    public class NewMigrationItemModel
    {
        [Required]
        public UserType ExportType { get; set; }

        [Required]
        public UserType ImportType { get; set; }

        public bool Migrate { get; set; }

        [Required]
        public string ExportName { get; set; }

        [Required]
        public string ImportName { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Password { get; set; }

        public string DocumentsPath { get; set; }

        public string ArchivePath { get; set; }

        /// <summary>
        /// Like the other bool properties here, this defaults to false when the request omits it.
        /// </summary>
        public bool Mail { get; set; }

        public bool Contacts { get; set; }

        public bool Tasks { get; set; }

        public bool Drive { get; set; }

        public bool Calendar { get; set; }

        public bool Sites { get; set; }

        public bool Notes { get; set; }

        public string ObjectRef { get; set; }

        public string ImportObjectRef { get; set; }
    }
}
