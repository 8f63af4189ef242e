using System.Collections.Generic;

namespace mireza.Migration.Backup.Models
{
    public sealed class BackupItemsResults<T> where T : class
    {
        public IList<T> Items { get; set; }

        /// <summary>
        /// Next page token to get following items.
        /// </summary>
        public string NextPageToken { get; set; }
    }
}
