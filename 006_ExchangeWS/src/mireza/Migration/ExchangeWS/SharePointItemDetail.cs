/*
 * Describes one SharePoint item with its hash, id, destination path, size, document id and depth.
 * ToString gives it as JSON, and Equals treats two items with the same depth and path as the same
 * item.
 */
using System;
using Newtonsoft.Json;

namespace mireza.Migration.ExchangeWS
{
    public class SharePointItemDetail
    {
        public string Hash { get; set; }
        public int ItemId { get; set; }
        public string DestinationPath { get; set; }
        public long Size { get; set; }
        public string DocumentId { get; set; }
        public int Depth { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SharePointItemDetail compareTo))
            {
                return false;
            }

            // With equal depth and a non-null path, only the path is compared, ignoring case:
            // depth 2 with paths "/A/b" and "/a/B" counts as equal even if the hashes differ.
            // Otherwise every field is compared exactly, and Depth is not among them, so items
            // that differ only in depth are equal.
            return Depth != compareTo.Depth || DestinationPath == null
                ? DestinationPath == compareTo.DestinationPath &&
                Equals(DocumentId, compareTo.DocumentId) && Equals(Hash, compareTo.Hash) &&
                Equals(ItemId, compareTo.ItemId) && Equals(Size, compareTo.Size)
                : DestinationPath.Equals(compareTo.DestinationPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
