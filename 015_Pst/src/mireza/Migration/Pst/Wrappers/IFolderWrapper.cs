namespace mireza.Migration.Pst.Wrappers
{
    /// <summary>
    /// Wrapper interface for all PST Folder implementations.
    /// Every folder implementation will need to extend this interface
    /// and provide the PST specific implementation
    /// </summary>
    public interface IFolderWrapper
    {
        long Id { get; }
        string DisplayName { get; }
        string ContainerClass { get; }
        int ItemCount { get; }
        bool HasSubFolders { get; }
    }
}
