/*
 * Holds a size and count pair for a batch and can print itself as JSON.
 */
using System.Security;
using System.Security.Claims;
using Newtonsoft.Json;

namespace mireza.Migration.SharePoint.Common
{
    public class Batch
    {
        public Batch(long size, int count)
        {
            Size = size;
            Count = count;
        }

        public long Size { get; set; }
        public int Count { get; set; }

        public override string ToString()
        {
            // Serializes both properties, so Size 1024 and Count 3 give {"Size":1024,"Count":3}.
            return JsonConvert.SerializeObject(this);
        }
    }
}
