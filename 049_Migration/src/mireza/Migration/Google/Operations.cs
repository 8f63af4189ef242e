namespace mireza.Migration.Google
{
    /// <summary>
    /// What a contact sync does with one contact; stored as an int in the contact's Operation.
    /// </summary>
    public static class Operations
    {
        public enum OpMode
        {
            NO_ACTION,
            INSERT,
            UPDATE,
            DELETE
        }
    }
}
