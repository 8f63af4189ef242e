namespace mireza.Migration.Core
{
    /// <summary>
    /// Fixed values of the Box environment: the id and path of the root folder and the extension
    /// of Box Notes.
    /// </summary>
    public static class Env
    {
        /// <summary>The id of the root ("All Files") folder of a Box account.</summary>
        public const string RootFolderId = Constants.RootFolderId;

        /// <summary>The path that Box gives the root folder in built folder paths.</summary>
        public const string BoxRootPath = "/All Files";

        public const string NotesExtension = ".boxnote";
    }
}
