namespace PoweredBy.Common.FileCompressionManager
{
    public enum FileCompressionItemType
    {
        File,
        Directory
    }

    /// <summary>
    /// A new item is Pending; the worker sets Completed or Error, and only Completed items are
    /// deleted afterwards.
    /// </summary>
    public enum FileCompressionItemStatus
    {
        Pending,
        Completed,
        Error
    }

    /// <summary>
    /// What a job does when its zip file already exists.
    /// </summary>
    public enum ZipFileTargetExistsStrategyType
    {
        Append,
        Rename,
        Delete,
        Abandon
    }

    /// <summary>
    /// The member name Abandonded is spelled as its callers write it.
    /// </summary>
    public enum FileCompressionJobStatus
    {
        Idle,
        Completed,
        Error,
        Abandonded
    }

    public enum FileCompressionManagerStatus
    {
        Idle,
        Running,
        Error
    }
}
