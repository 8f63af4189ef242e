/*
 * A mutable holder that pairs a source space id with the entry id of its last message, through
 * plain get and set properties.
 */
namespace mireza.Migration.Google.Import.Spaces
{
#pragma warning disable 1591
    public class GoogleSpaceRehydrationMessageIdentifier
    {
        private string _sourceSpaceId;
        private string _lastMessageEntryId;

        public GoogleSpaceRehydrationMessageIdentifier()
        {

        }

        public string SourceSpaceId { get => _sourceSpaceId; set => _sourceSpaceId = value; }
        public string LastMessageEntryId { get => _lastMessageEntryId; set => _lastMessageEntryId = value; }
    }
}
