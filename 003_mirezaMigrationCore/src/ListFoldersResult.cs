/*
 * Carries a list of FolderInfo items with a separate TotalCount. Nothing here ties TotalCount to
 * Items.Count, so the two can differ.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;
    using System.Collections.Generic;

    public class ListFoldersResult
    {
        private IList<FolderInfo> items;
        private int totalCount;

        public IList<FolderInfo> Items
        {
            get
            {
                return this.items;
            }

            set
            {
                this.items = value;
            }
        }

        public int TotalCount
        {
            get
            {
                return this.totalCount;
            }

            set
            {
                this.totalCount = value;
            }
        }
    }
}
