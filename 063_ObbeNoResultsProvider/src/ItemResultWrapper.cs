/*
 * Carries a set of result items together with TotalCount, which is set separately and is not tied
 * by this code to the size of Items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PoweredBy.ResultsProvider
{
    [DataContract]
    public class ItemResultWrapper
    {
        private int totalCount;
        private IList<ItemResultModel> items;

        [DataMember]
        public int TotalCount
        {
            get { return totalCount; }
            set { totalCount = value; }
        }

        [DataMember]
        public IList<ItemResultModel> Items
        {
            get { return items; }
            set { items = value; }
        }

    }
}
