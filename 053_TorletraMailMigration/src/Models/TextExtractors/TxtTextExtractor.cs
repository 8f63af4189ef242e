/*
 * Decodes a text file's bytes with Encoding.Default, whose code page depends on the runtime and
 * system. Errors, including null input, are logged and yield null.
 */
using System;
using System.Text;
using TorletraAcm.v2.Data;
using log4net;
using Torletra.MailMigration.Log;

namespace Torletra.MailMigration.Models.TextExtractors
{	
	internal class TxtTextExtractor : TextExtractor
	{
		private readonly ILog _log = LogManager.GetLogger(typeof(TxtTextExtractor)) ?? new NullLogger();

		internal override string ExtractText(byte[] fileBytes)
		{
			try
			{
				return Encoding.Default.GetString(fileBytes);
			}
			catch (Exception ex)
			{
				_log.Error("Failed to extract words from text document", ex);
			}
			return null;
		}
	}
}
