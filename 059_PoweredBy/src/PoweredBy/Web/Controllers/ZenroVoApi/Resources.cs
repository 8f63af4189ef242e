namespace PoweredBy.Web.Controllers.ZenroVoApi
{
    /// <summary>
    /// Texts of the automation API's error answers. Declared in the controllers' own namespace so
    /// that it is the Resources they read (not the engine's mireza.Migration.Core.Resources).
    /// A text ending in a space or a word is followed by the value the caller appends.
    /// </summary>
    internal static class Resources
    {
        public static string ModelValidationFailed => "Model validation failed.";
        public static string BadRequest_InvalidRequest => "The request is invalid.";
        public static string BadRequest_ItemsMissing => "Items not found:";
        public static string BadRequest_WrongDataNoItems => "No items were given.";
        public static string BadRequest_WrongDataTooMuchItems => "Too many items. The maximum number of items per request is";
        public static string ProjectAlreadyArchived => "The project is archived.";
        public static string Migrate_AlreadyExists => "A migration with this name already exists: ";
        public static string Update_Source_And_SourceSettings => "The source and its settings must be updated together.";
        public static string Update_Destination_And_DestinationSettings => "The destination and its settings must be updated together.";
        public static string Delete_Running_Migration => "A running migration cannot be deleted.";
        public static string Inventory_InProgress => "An inventory scan is in progress.";
        public static string Migrate_EnvScan_TestConnDisabled => "The connection test is not available for the source platform '";
        public static string Migrate_EnvScan_TestConnDisabled2 => "'.";
        public static string Migrate_EnvScan_CannotFindTest => "The connection test was not found.";
        public static string Migrate_AssociatedProjectArchived => "The project of this migration (";
        public static string Migrate_AssociatedProjectArchived2 => ") is archived.";
        public static string Migrate_InventoryScanInProgress => "The migration cannot start while an inventory scan is in progress.";
        public static string Migrate_Start_CannotStart => "The migration cannot be started.";
        public static string Migrate_Start_CheckSettings => "Check the migration settings.";
        public static string Migrate_Start_NoItems => "The migration has no items to start.";
        public static string Migrate_Start_DuplicateItemsExist => "Duplicate items exist: ";
        public static string Migrate_Start_NoFailedItemsRetry => "There are no failed items to retry.";
        public static string Migrate_Start_NoFailedUsersRetry => "There are no failed users to retry.";
        public static string Migrate_ImportInProgress => "An import of migration items is in progress.";
    }
}
