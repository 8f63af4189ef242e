/*
 * Plain data holder for a document's id, file name and size.
 */
namespace mireza.Common
{
	public class PartialDocumentEntry
	{
		public PartialDocumentEntry() { }

		public string Id { get; set; }
		public string FileName { get; set; }
		public long Size { get; set; }
	}
}
