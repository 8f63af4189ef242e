/*
 * Turns an Atom entry into its XML text by saving it into an in-memory stream, then reading that
 * stream back as a string.
 */
using System.IO;
using mireza.Common;
using mireza.Migration.Google;
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Extensions;

internal sealed class AtomXmlSerializer
{
	public static string SerializeEntryToXml(AtomEntry entry)
	{
		using (var memoryStream = new MemoryStream())
		{
			entry.SaveToXml(memoryStream);
			// Rewinds so reading starts at the first written byte rather than where writing left
			// the position.
			memoryStream.Seek(0, SeekOrigin.Begin);
			using (var reader = new StreamReader(memoryStream))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
