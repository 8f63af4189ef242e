/*
 * Splits an mbox archive line by line, copying lines to the output until the next "From "
 * separator ends the current message. The separator that ends one call also opens the next
 * message, so the identifier parsed from it is kept in _nextMailItemIdentifier and returned by the
 * following call. After the very first separator, that field holds the NEEDS_SET_FOR_LOGIC marker,
 * because the identifier has already been returned directly.
 */
using System;
using System.IO;

namespace mireza.Migration.Core.EmailArchive
{
	public class MboxoBinaryParser : MboxBinaryParser
	{
		private FileSystemArchiveFormatType _format;
		public MboxoBinaryParser(Stream stream,
			FileSystemArchiveFormatType formatType,
			string encoding = null) : base(stream, encoding)
		{
			_format = formatType;
		}

		public MboxoBinaryParser(string fileName, FileSystemArchiveFormatType formatType) : base(fileName)
		{
			_format = formatType;
		}

		public override void GetNextEmail(Stream outStream, out string identifier)
		{
			identifier = null;

			using (MemoryStream ms = new MemoryStream(1024))
			{
				while (_mboxStream.ReadLineOfBytes(BinaryLineBreak, ms) != -1)
				{
					if (ms.GetBuffer().StartsWith(BinarySeparator, 0))
					{
						if (String.IsNullOrEmpty(_nextMailItemIdentifier))
						{
							if (String.IsNullOrEmpty(identifier))
							{
								identifier = CleanIdentifier(ms.GetBuffer(), 0, (int) ms.Length);
								_nextMailItemIdentifier = NEEDS_SET_FOR_LOGIC;
							}
						}
						else
						{
							if (String.IsNullOrEmpty(identifier))
							{
								identifier = _nextMailItemIdentifier;
							}
							_nextMailItemIdentifier = CleanIdentifier(ms.GetBuffer(), 0, (int) ms.Length);
						}

						// A separator read before any line was written, as at the start of the
						// file, does not end the message.
						if (outStream.Length > 0)
						{
							return;
						}
					}
					else
					{
						// For MboxRd, one quote byte is dropped when StartsWith matches the quote
						// and separator patterns; for Mboxo, only a line starting with ">From "
						// loses its quote.
						var startPosition = GetLineStartPos(ms.GetBuffer());
						outStream.Write(ms.GetBuffer(), startPosition, (int) ms.Length - startPosition);
					}
				}
			}

			// At the end of the stream, the identifier saved from the last separator belongs to
			// this final message.
			if (string.IsNullOrEmpty(identifier))
			{
				identifier = _nextMailItemIdentifier;
			}
		}

		public int GetLineStartPos(byte[] line)
		{
			switch (_format)
			{
				case FileSystemArchiveFormatType.MboxRd:
					if (line.StartsWith(BinaryQuote, BinarySeparator))
					{
						return BinaryQuote.Length;
					}
					break;
				case FileSystemArchiveFormatType.Mboxo:
					if (line.StartsWith(MboxoReplaceFrom, 0))
					{
						return BinaryQuote.Length;
					}
					break;
			}
			return 0;
		}
	}
}
