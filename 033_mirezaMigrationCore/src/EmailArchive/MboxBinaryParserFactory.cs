/*
 * Picks the parser class for an archive format. Both mbox O formats share one class and both mbox
 * CL formats another, each given the format so it can choose its quote handling. An empty path is
 * rejected first, and any other format throws ArgumentOutOfRangeException.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core.EmailArchive
{
  public static class MboxBinaryParserFactory
  {
    public static MboxBinaryParser GetParserForSelectedFormat(FileSystemArchiveFormatType format, string filePath)
    {
      ThrowIf.Argument.IsEmpty(filePath, "filePath");

      switch (format)
      {
        case FileSystemArchiveFormatType.MboxO:
        case FileSystemArchiveFormatType.ZantazMboxO:
          return new MboxoBinaryParser(filePath, format);
        case FileSystemArchiveFormatType.MboxCL:
        case FileSystemArchiveFormatType.ZantazMboxCL:
          return new MboxClBinaryParser(filePath, format);
        case FileSystemArchiveFormatType.Eml:
          return new EmlBinaryParser(filePath);
        case FileSystemArchiveFormatType.Msg:
          return new MsgBinaryParser(filePath);
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
