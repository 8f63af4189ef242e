namespace mireza.Migration.SharePoint.Common.Models
{
    /// <summary>
    /// The JSON content of a Teams "messageReference" attachment: the quoted message's id, a
    /// preview of its text and who sent it.
    /// </summary>
    public class TeamsChatMessageReference
    {
        public string MessageId { get; set; }

        public string MessagePreview { get; set; }

        public TeamsChatMessageReferenceSender MessageSender { get; set; }
    }

    public class TeamsChatMessageReferenceSender
    {
        public TeamsChatMessageReferenceIdentity User { get; set; }
    }

    public class TeamsChatMessageReferenceIdentity
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }
}
