namespace mireza.Migration.SharePoint.Common
{
    /// <summary>Internal names of the standard fields of a SharePoint list item.</summary>
    public static class OneDriveConstants
    {
        public const string Created = "Created";
        public const string LastModified = "Modified";
        public const string UniqueId = "UniqueId";
    }
}
