namespace mireza.Migration.SharePoint.Common
{
    /// <summary>Query parts of the SharePoint REST calls built in <see cref="EndPoints"/>.</summary>
    public static class SharePointObjectConstants
    {
        /// <summary>The @listUrl alias value: the list is addressed by GetByTitle, so it stays empty.</summary>
        public const string ListUrl = "";

        /// <summary>$expand of RenderListDataAsStream: the item's fields.</summary>
        public const string ExpandString = "ListItemAllFields";

        /// <summary>Further query parameters of RenderListDataAsStream: every item of every folder.</summary>
        public const string ViewFieldsString = "View=&Scope=RecursiveAll";
    }
}
