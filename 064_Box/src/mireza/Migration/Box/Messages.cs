namespace mireza.Migration.Box
{
    /// <summary>
    /// Log lines and retry descriptions of the Box services; {n} are the arguments passed with them.
    /// </summary>
    internal static class Messages
    {
        /// <summary>Names a Box call for the retry log.</summary>
        public const string LogBoxCommand = "Box command";
        public const string LogBoxMessageGetStreamBox = "Box: getting the file content stream";

        public const string LogBoxErrorListAllFileFolder = "Box: listing all files and folders failed: {0}";
        public const string LogErrorGettingGroups = "Box: getting the groups failed: {0}";
        public const string LogBoxErrorGettingUsers = "Box: getting the users failed: {0}";
        public const string LogBoxErrorGettingFavorites = "Box: getting the favorites failed: {0}";
        /// <summary>{0} items found in folder {1} ({2}) for user {3}.</summary>
        public const string LogBoxFolderFound = "Box: {0} items found in folder '{1}' ({2}) for user {3}";
        public const string LogBoxFolderNotFound = "Box: folder not found: {0}";
        /// <summary>{0} the item, {1} the error.</summary>
        public const string LogBoxErrorProcessItem = "Box: processing item '{0}' failed: {1}";
        /// <summary>{0} the item id, {1} its name.</summary>
        public const string LogBoxItemsTypeEmpty = "Box: item {0} ('{1}') has no type";
        /// <summary>{0} the item type, {1} its name.</summary>
        public const string LogBoxValidItemTypeCollaborations = "Box: getting the collaborations of {0} '{1}'";
        /// <summary>{0} the count, {1} the item type, {2} its id, {3} its name.</summary>
        public const string LogBoxValidItemTypeCollaborationsFinal = "Box: {0} collaborations found for {1} {2} ('{3}')";
        /// <summary>{0} the item type, {1} its id, {2} its name, {3} the error.</summary>
        public const string LogBoxErrorGettingCollaborator = "Box: getting the collaborations of {0} {1} ('{2}') failed: {3}";

        /// <summary>{0} the Box user id, {1} the email.</summary>
        public const string LogBoxFoundIdForUser = "Box: user id {0} found for {1}";
        public const string LogBoxErrorSettingBoxId = "Box: could not find the Box user id of the user";
        public const string LogBoxErrorFolderInfo = "Box: getting the folder information failed: {0}";
        public const string LogBoxErrorFileInfo = "Box: getting the file information failed: {0}";
        public const string LogBoxRequestUrl = "Box: request {0}";
        public const string LogBoxEmptyFolder = "Box: the folder is empty";
        public const string LogBoxErrorListFolder = "Box: listing the folder failed: {0}";
    }
}
