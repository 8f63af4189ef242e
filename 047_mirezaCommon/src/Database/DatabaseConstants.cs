namespace mireza.Common.Database
{
    /// <summary>
    /// Column names of the item result tables, also used as the names of query parameters.
    /// </summary>
    public static class DatabaseConstants
    {
        public const string Id = "Id";
        public const string Code = "Code";
        public const string UserId = "UserId";
        public const string Operation = "Operation";
        public const string Reason = "Reason";
    }
}
