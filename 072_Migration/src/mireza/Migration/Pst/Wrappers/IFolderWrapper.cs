namespace mireza.Migration.Pst.Wrappers
{
    /// <summary>
    ///   The IFolderWrapper interface is the main entry point to these wrapper classes.
    /// </summary>
    public interface IFolderWrapper
    {
        /// <summary>
        ///   Gets the folder Id.
        /// </summary>
        long Id { get; }

        /// <summary>
        ///   Gets the display name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        ///   Gets the container class.
        /// </summary>
        string ContainerClass { get; }

        /// <summary>
        ///   Gets the item count.
        /// </summary>
        int ItemCount { get; }

        /// <summary>
        ///   Return True is the folder does have sub folders; otherwise return False.
        /// </summary>
        bool HasSubFolders { get; }
    }
}
