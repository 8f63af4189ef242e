/*
 * Attributes shared by published events, returned by the metadata helper.
 */
namespace mireza.Migration.Core.MaaS.Models
{
    public class CommonAttributesMetadata
    {
        public string Domain { get; set; }
        public string CorrelationId { get; set; }
        public string RelayState { get; set; }
        public string Publisher { get; set; }
    }
}
