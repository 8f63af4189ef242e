/*
 * Pairs one page of configuration entries with a TotalCount for paging.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models.Paged
{
    public class ConfigurationPagedEntry : IPagedEntry<ConfigurationEntry>
    {
        public int TotalCount { get; set; }
        public IList<ConfigurationEntry> Items { get; set; }
    }
}
