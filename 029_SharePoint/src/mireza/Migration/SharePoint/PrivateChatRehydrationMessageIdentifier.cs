/*
 * Holds a pair of message identifiers for private chat rehydration.
 */
namespace mireza.Migration.SharePoint
{
	public class PrivateChatRehydrationMessageIdentifier
	{
		public string LatestMessageEntryId { get; set; }
		public string RehydrationMessageId { get; set; }
	}
}
