namespace mireza.Migration.Notes
{
    /// <summary>
    /// What a Notes database is opened and read for; decides which form types pass.
    /// </summary>
    internal enum ImportScope
    {
        None,
        Mail,
        Contacts,
        Groups,
        Calendar,
        Resource
    }
}
