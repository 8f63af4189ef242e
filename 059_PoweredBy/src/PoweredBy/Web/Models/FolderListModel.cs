/*
 * Carries a list of FolderInfo items and a total count that is set separately from the list.
 */
using System.Collections.Generic;
using System.Web;
using mireza.Migration.Core;

namespace PoweredBy.Web.Models
{
    public class FolderListModel
    {
        public IList<FolderInfo> Folders { get; set; }
        public int TotalCount { get; set; }
    }
}
