/*
 * Picks the parser for an archive format. MboxRd and Mboxo use the line-scanning parser, and
 * MboxCl and MboxCl2 use the Content-Length parser. Eml has its own parser, and any other value
 * throws ArgumentOutOfRangeException.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core.EmailArchive
{
	public static class MboxBinaryParserFactory
	{
		public static MboxBinaryParser GetParserForSelectedFormat(FileSystemArchiveFormatType format,
			string filePath)
		{
			// An empty path throws before any format is checked.
			ThrowIf.Argument.IsEmpty(filePath, "filePath");
			switch (format)
			{
				case FileSystemArchiveFormatType.MboxRd:
				case FileSystemArchiveFormatType.Mboxo:
					return new MboxoBinaryParser(filePath, format);
				case FileSystemArchiveFormatType.MboxCl:
				case FileSystemArchiveFormatType.MboxCl2:
					return new MboxClBinaryParser(filePath, format);
				case FileSystemArchiveFormatType.Eml:
					return new EmlBinaryParser(filePath);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
