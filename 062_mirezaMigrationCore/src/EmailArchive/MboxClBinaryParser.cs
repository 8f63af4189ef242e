/*
 * Splits an mbox archive whose messages carry a Content-Length header by reading each message as
 * one block of bytes. GetNextContentLength looks ahead from the current position and finds the
 * total size of the next message. It then seeks back, so GetNextEmail can read the separator,
 * headers and body in a single pass. For MboxCl, a leading quote is removed when the block starts
 * with ">From ".
 */
using System;
using System.IO;

namespace mireza.Migration.Core.EmailArchive
{
	public class MboxClBinaryParser : MboxBinaryParser
	{
		private FileSystemArchiveFormatType _format;
		public MboxClBinaryParser(string fileName, FileSystemArchiveFormatType formatType) : base(fileName)
		{
			_format = formatType;
		}

		#region Private methods
		/// <summary>
		/// The total counts the header lines plus the body: for example, if the separator, the
		/// headers and the blank line take 300 bytes and the header says Content-Length: 1200, the
		/// result is 1500.
		/// </summary>
		private int GetNextContentLength()
		{
			long position = _mboxStream.Position;
			int length = 0;
			using (MemoryStream ms = new MemoryStream(1024))
			{
				// skip over Separator
				_mboxStream.ReadLineOfBytes(BinaryLineBreak, ms);
				while (!ms.GetBuffer().StartsWith(BinaryContentLength, 0))
				{
					if (_mboxStream.ReadLineOfBytes(BinaryLineBreak, ms) == -1)
					{
						// Reaching the end of the stream before a Content-Length header is found
						// stops parsing of the whole folder.
						throw new MailArchiveExportException("Error parsing the folder. " +
						                                     "The email body should always start with a separator.");
					}
				}
				length = GetLength(Encoding.GetString(ms.GetBuffer(), 0, (int) ms.Length));
				// Reads on through the remaining headers up to the first blank line, so the blank
				// line is counted in the header bytes.
				while (_mboxStream.ReadLineOfBytes(BinaryLineBreak, ms) != -1
				       && Encoding.GetString(ms.GetBuffer(), 0, (int) ms.Length).Trim().Length != 0)
				{
				}
				length += (int) (_mboxStream.Position - position);
			}
			_mboxStream.Seek(position, SeekOrigin.Begin);
			return length;
		}
		#endregion

		#region Method
		/// <summary>
		/// The identifier is always null for this format.
		/// </summary>
		public override void GetNextEmail(Stream outStream, out string identifier)
		{
			identifier = null;
			int contentLength = GetNextContentLength();
			// The length is clamped to the bytes left, so a header that claims too much near the
			// end of the file only shortens the last message.
			long remaining = Math.Max(_mboxStream.Length - _mboxStream.Position, 0);
			if (contentLength > remaining)
			{
				contentLength = (int) remaining;
			}
			// The buffer is sized to hold the separator, the headers and the body.
			byte[] buffer = new byte[contentLength];
			// Reads repeat until the buffer is full, as one Read may return fewer bytes.
			int read = 0, count;
			while (read < contentLength && (count = _mboxStream.Read(buffer, read, contentLength - read)) > 0)
			{
				read += count;
			}

			var startPosition = GetLineStart(buffer);
			outStream.Write(buffer, startPosition, buffer.Length - startPosition);
		}

		/// <summary>
		/// For example, "Content-Length: 1200" followed by a line break gives 1200; a negative or
		/// non-numeric value throws MailArchiveExportException.
		/// </summary>
		private int GetLength(string contentLength)
		{
			string lengthString = contentLength.Replace(ContentLengthField, String.Empty).Trim();

			int result;
			if (Int32.TryParse(lengthString, out result) && result >= 0)
			{
				return result;
			}
			throw new MailArchiveExportException("Failed to parse the Content-Length field. " +
			                                     $"Please make sure the length of email content is correct. {lengthString}");
		}

		/// <summary>
		/// Only the start of the whole block is checked, not each line inside it.
		/// </summary>
		private int GetLineStart(byte[] line)
		{
			if (_format == FileSystemArchiveFormatType.MboxCl 
			    && line.StartsWith(MboxoReplaceFrom, 0))
			{
				return BinaryQuote.Length;
			}
			return 0;
		}

		#endregion
	}
}
