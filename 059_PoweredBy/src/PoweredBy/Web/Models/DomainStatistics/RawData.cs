/*
 * A flat row of raw figures: a count with the domain and reseller, and source and destination
 * types held as single strings rather than as lists as in DomainInfo.
 */
using System;

namespace PoweredBy.Web.Models.DomainStatistics
{
    public class RawData
    {
        private int _count;
        /// <summary>
        /// System.String is the same type as the string keyword used by the properties.
        /// </summary>
        private String _domain;
        private String _reseller;
        private String _sourceTypes;
        private String _destinationTypes;

        public int Count { get => _count; set => _count = value; }
        public string Domain { get => _domain; set => _domain = value; }
        public string Reseller { get => _reseller; set => _reseller = value; }
        public string SourceTypes { get => _sourceTypes; set => _sourceTypes = value; }
        public string DestinationTypes { get => _destinationTypes; set => _destinationTypes = value; }
    }
}
