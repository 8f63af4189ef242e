/*
 * Holds the paging, search and sort values that every table request shares; derived parameter
 * classes add their own filters.
 */
using Newtonsoft.Json;

namespace PoweredBy.Web.Models.Common
{
    public class BaseDataTableParameters
    {
        public int Echo { get; set; }

        public int DisplayStart { get; set; }

        public int DisplayLength { get; set; }

        public string Search { get; set; }

        public string SortingColumn { get; set; }

        public string SortingDirection { get; set; }
    }
}
