namespace mireza.Migration.Core
{
    /// <summary>
    /// Layout Category for GroupWise Accounts
    /// </summary>
    /// <seealso cref="mireza.Migration.Core.ReportingLayoutCategoryAttribute" />
    public class GroupWise : ReportingLayoutCategoryAttribute
    {        
    }
}
