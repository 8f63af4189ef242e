namespace mireza.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Result codes of an exported Teams message (HTTP status codes, as in the other item
    /// results: 200 done, 201 already there from an earlier run).
    /// </summary>
    internal enum ItemResultStatus
    {
        OK = 200,
        ItemAlreadyExportedMessage = 201,
    }
}
