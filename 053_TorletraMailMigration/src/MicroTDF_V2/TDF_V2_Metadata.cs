using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torletra.MailMigration.MicroTDF_V2
{
    /// <summary>
    /// The metadata of a micro-TDF v2 link: who sent what to whom, the TDF of the message body and the
    /// TDFs of its attachments. It is serialized to JSON and uploaded encrypted; the reader page
    /// decrypts it with the key and IV carried in the link.
    /// </summary>
    public class TDF_V2_Metadata
    {
        [JsonProperty("senderEmail")]
        public string SenderEmail { get; set; }

        [JsonProperty("sentDateTime")]
        public string SentDateTime { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("recipients")]
        public List<string> Recipients { get; set; }

        [JsonProperty("contractUri")]
        public string ContractUri { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("attachments")]
        public List<string> Attachments { get; set; }
    }
}
