namespace mireza.Common
{
    /// <summary>
    /// Unknown comes last, so adding a member before it shifts its integer value.
    /// </summary>
    public enum CmtDbType
    {
        Sqlite,
        SqlServer,
        Unknown
    }  
}
