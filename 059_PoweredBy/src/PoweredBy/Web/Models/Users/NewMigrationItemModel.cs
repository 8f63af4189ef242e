/*
 * Gathers the import and export type choices, the selected type of each, the user, and, for each
 * string key, one flag per migration item column name.
 */
namespace PoweredBy.Web.Models.Users
{
    using PoweredBy.Domain.Utils;
    using System.Collections.Generic;

    public class NewMigrationItemModel
    {
        public List<MigrationItemTypeModel> ImportTypes { get; set; }

        public List<MigrationItemTypeModel> ExportTypes { get; set; }

        public UserModel User { get; set; }

        public MigrationItemTypeModel SelectedImportType { get; set; }

        public MigrationItemTypeModel SelectedExportType { get; set; }

        public Dictionary<string, Dictionary<MigrationItemColumnName, bool>> PossibleFieldsConfiguration { get; set; }
    }
}
