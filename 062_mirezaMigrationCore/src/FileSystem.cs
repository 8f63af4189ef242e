namespace mireza.Migration.Core
{
    /// <summary>
    /// Report Category for File System exports
    /// </summary>
    public class FileSystem : ReportingLayoutCategoryAttribute
    {
    }
}
