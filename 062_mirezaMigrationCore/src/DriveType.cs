namespace mireza.Migration.Core
{
    /// <summary>
    /// Where the documents attached to a migrated e-mail were uploaded (named in the notice that
    /// EmailUtils adds to the message body). Files outside mireza.Migration.Core also see
    /// System.IO.DriveType through the global usings: they name this one with
    /// `using DriveType = mireza.Migration.Core.DriveType;`.
    /// </summary>
    public enum DriveType
    {
        GoogleDrive,
        OneDrive,
        Azure,
        GoogleStorage,
        Amazon
    }
}
