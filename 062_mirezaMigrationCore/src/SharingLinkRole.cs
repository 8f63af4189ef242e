namespace mireza.Migration.Core
{
    /// <summary>
    /// Values start at 1, so 0 is not a defined role.
    /// </summary>
    public enum SharingLinkRole
    {
        /// <summary>
        ///     Role is view only
        /// </summary>
        View = 1,

        /// <summary>
        ///     Role is edit
        /// </summary>
        Edit = 2
    }
}
