/*
 * Configuration for the user grid: column visibility by name, allowed actions, nested per-column
 * settings, batch type and the source and destination platforms.
 */
namespace PoweredBy.Web.Models.Users
{
    using mireza.Migration.Core;


    using System.Collections.Generic;

    public class UserGridConfigModel
    {
        public UserGridConfigModel()
        { 
        }

        /// <summary>
        /// No property is set in the constructor, so each stays null until assigned.
        /// </summary>
        public Dictionary<string, bool> VisibleColumns { get; set; }

        public AllowedActionsModel AllowedActions { get; set; }

        public Dictionary<string, Dictionary<string, bool>> ColumnsConfiguration { get; set; }

        public MelveVia.Grpc.Common.Models.Enums.MigrationItemsBatchType ItemsBatchType { get; set; }

        public MigrationPlatformExport SourcePlatform { get; set; }

        public MigrationPlatformImport DestinationPlatform { get; set; }
    }
}
