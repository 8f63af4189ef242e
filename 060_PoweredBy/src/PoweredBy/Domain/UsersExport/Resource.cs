namespace PoweredBy.Domain.UsersExport
{
    /// <summary>
    /// Messages of the user list import.
    /// </summary>
    internal static class Resource
    {
        public static string EmptyInputImportMessage => "The file contains no items to import.";
    }
}
