/*
 * Pairs one page of project entries with a TotalCount for paging.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models.Paged
{
    public class ProjectPagedEntry : IPagedEntry<ProjectEntry>
    {
        public int TotalCount { get; set; }
        public IList<ProjectEntry> Items { get; set; }
    }
}
