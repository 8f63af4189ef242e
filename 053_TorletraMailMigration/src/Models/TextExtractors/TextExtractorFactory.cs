/*
 * Picks an extractor from the file name's extension, lowercased so ".PDF" also matches. Unknown
 * extensions, names without one and null names all give null.
 */
using System.IO;

namespace Torletra.MailMigration.Models.TextExtractors
{
	internal static class TextExtractorFactory
	{
		internal static TextExtractor GetTextExtractor(string fileName)
		{
			var extension = Path.GetExtension(fileName)?.ToLower();
			switch (extension)
			{
				case ".txt":
					return new TxtTextExtractor();
				case ".pdf":
					return new PdfTextExtractor();
				case ".docx":
				case ".xlsx":
				case ".pptx":
					return new MsOfficeDocsTextExtractor();
				default:
					return null;
			}
		}
	}
}
