/*
 * Pulls plain text from Office Open XML files (docx, xlsx, pptx) by opening the bytes as a zip
 * archive and stripping XML tags from selected parts. ExtractText makes three AddTextFromDocument
 * passes over the one open archive, all appending to a shared StringBuilder. Any failure is logged
 * and turns the result into null.
 */
using System;
using System.IO;
using System.Text;
using Torletra.MailMigration.Log;
using Ionic.Zip;
using log4net;
using System.Text.RegularExpressions;

namespace Torletra.MailMigration.Models.TextExtractors
{
	internal class MsOfficeDocsTextExtractor : TextExtractor
	{
		private readonly ILog _log = LogManager.GetLogger(typeof(MsOfficeDocsTextExtractor)) ?? new NullLogger();

		/// <summary>
		/// Replacing each tag with a space keeps words from neighbouring elements apart, e.g.
		/// &lt;w:t&gt;a&lt;/w:t&gt;&lt;w:t&gt;b&lt;/w:t&gt; becomes " a  b " rather than "ab".
		/// </summary>
		private readonly Regex _tagsRegex = new Regex("<[^>]+>", RegexOptions.Compiled);

		internal override string ExtractText(byte[] fileBytes)
		{
			try
			{
				var extractedText = new StringBuilder();
				using (var stream = new MemoryStream(fileBytes))
				{
					using (var zip = Ionic.Zip.ZipFile.Read(stream))
					{
						AddTextFromDocument(zip, "document.xml", "word", extractedText);
						AddTextFromDocument(zip, "sharedStrings.xml", "xl", extractedText);
						// A part adds text only if it matches its mask inside its folder, so a
						// docx yields no slide text, and absent parts add nothing.
						AddTextFromDocument(zip, "slide*.xml", "ppt\\slides", extractedText);
					}
				}

				return extractedText.ToString();
			}
			catch (Exception ex)
			{
				_log.Error("Failed to extract text from office document", ex);
			}
			return null;
		}
		
		private void AddTextFromDocument(ZipFile file, string fileMask, string filePathInZip, StringBuilder builder)
		{
			foreach (var entry in file.SelectEntries(fileMask, filePathInZip))
			{
				using (var memoryStream = new MemoryStream())
				{
					entry.Extract(memoryStream);
					// Decodes as UTF-8, the encoding Office XML parts are stored in.
					var content = Encoding.UTF8.GetString(memoryStream.ToArray());
					// Parts that are empty or only whitespace are skipped and add no blank line.
					if (!string.IsNullOrWhiteSpace(content))
					{
						builder.AppendLine(_tagsRegex.Replace(content, " "));
					}
				}
			}
		}
	}
}
