/*
 * Extracts PDF text through PdfSharpHelper, and in a second overload turns that text into keyed
 * search tokens. Both methods log any exception and return null instead of throwing.
 */
using System;
using TorletraAcm.v2.Data;
using log4net;
using Torletra.MailMigration.Log;
using Torletra.MailMigration.PDFExtract;
using Torletra.EncryptedSearch;

namespace Torletra.MailMigration.Models.TextExtractors
{
	internal class PdfTextExtractor : TextExtractor
	{
		private readonly ILog _log = LogManager.GetLogger(typeof(PdfTextExtractor)) ?? new NullLogger();

		internal override string ExtractText(byte[] fileBytes)
		{
			try
			{
				return PdfSharpHelper.GetText(fileBytes);
			}
			catch (Exception ex)
			{
				_log.Error("Failed to extract words from pdf document", ex);
			}
			return null;
		}

		internal string ExtractText(byte[] fileBytes, byte[] keyBytes)
		{
			try
			{
				// Calls the single-argument overload, so a PDF parse error is logged there first.
				var extractedText = ExtractText(fileBytes);

				return GenerateTokensFromText(extractedText, keyBytes);
			}
			catch (Exception ex)
			{
				_log.Error("Failed to extract words from pdf document", ex);
			}
			return null;
		}
	}    
}
