namespace PoweredBy.Web.Models.ViewModels
{
    /// <summary>
    /// CSS classes the page header gives its navigation items.
    /// </summary>
    public static class DisplayClasses
    {
        /// <summary>The class of the navigation item of the page being shown.</summary>
        public const string CURRENT = "current";
    }
}
