namespace mireza.Migration.Google
{
    /// <summary>
    /// Status checks on user status
    /// </summary>
    public enum UserCheckState
    {
        /// <summary>
        /// The user exists and is a member of the org.
        /// </summary>
        Exists,

        /// <summary>
        /// The user does not exist.
        /// </summary>
        DoesNotExist,

        /// <summary>
        /// The user exists, but has been suspended.
        /// </summary>
        Suspended,

        /// <summary>
        /// The user exists, but is not an org member.
        /// </summary>
        NonPrimary,

        /// <summary>
        /// The domain is a bad domain.
        /// </summary>
        BadDomain,

        /// <summary>
        /// There was an error checking for the user.
        /// </summary>
        Error,

        /// <summary>
        /// The user exists and is enabled for services.
        /// </summary>
        Services,

        /// <summary>
        /// The user is archived.
        /// </summary>
        Archived
    }
}
