/*
 * Holds name/value string pairs, a state id string and a total count that is kept apart from the
 * list.
 */
using mireza.Common;
using System.Collections.Generic;
using System.Web;

namespace PoweredBy.Web.Models
{
    public class ReplacementValuesModel
    {
        public ReplacementValuesModel() { }
        public string StateId { get; set; }
        public List<NameValueStringPair> Values { get; set; }
        public int TotalCount { get; set; }
    }
}
