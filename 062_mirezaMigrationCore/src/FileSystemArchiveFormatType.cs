namespace mireza.Migration.Core
{
    /// <summary>
    /// Format of a mail archive file; Auto lets the exporter pick one from the file.
    /// </summary>
    public enum FileSystemArchiveFormatType
    {
        Auto,
        Eml,
        Mbox,
        MboxCL,
        MboxO,
        Msg,
        ZantazMboxCL,
        ZantazMboxO
    }
}
