/*
 * Previews a bulk import as a file name, user items and a total that is set separately from the
 * count of Items.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Users
{
    public class BulkImportPreviewModel
    {
        public string Filename { get; set; } = string.Empty;

        public List<UserPreviewModel> Items { get; set; } = new List<UserPreviewModel>();

        public int TotalItems { get; set; }
    }
}
