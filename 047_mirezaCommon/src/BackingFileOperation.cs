namespace mireza.Common
{
    /// <summary>
    /// Says whether the backing file is removed or kept.
    /// </summary>
    public enum BackingFileOperation
    {
        Delete,
        Persist
    }
}
