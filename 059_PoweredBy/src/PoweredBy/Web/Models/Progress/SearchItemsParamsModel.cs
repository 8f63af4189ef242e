/*
 * Search request over the migration items of a configuration and archive, with text, paging,
 * sorting and one flag for each status to include.
 */
using System;

namespace PoweredBy.Web.Models.Progress
{
    public class SearchItemsParamsModel
    {
        [ConfigBinding(ColumnRole.Binary)]
        public Guid ConfigurationId { get; set; }

        [ConfigBinding(ColumnRole.ArchiveId)]
        public int ArchiveId { get; set; }
        public string SearchText { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string SortColumn { get; set; }
        public string SortDirection { get; set; }
        /// <summary>
        /// Each status flag defaults to false unless the request sets it.
        /// </summary>
        public bool Completed { get; set; }
        public bool InProgress { get; set; }
        public bool Failed { get; set; }
        public bool Waiting { get; set; }
    }
}
