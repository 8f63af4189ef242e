namespace mireza.Migration.Core.EmailArchive
{
    using System;

    using mireza.Common;

    /// <summary>
    /// Maps the configured archive format to a parser. The caller disposes the result, which closes
    /// the opened file.
    /// </summary>
    public static class MboxBinaryParserFactory
    {
        /// <summary>
        /// Gets a new instance of a message parser, using the selected format
        /// </summary>
        /// <param name="format">The format to parse</param>
        /// <param name="filePath">File to parse the emails from</param>
        /// <returns></returns>
        public static MboxBinaryParser GetParserForSelectedFormat(FileSystemArchiveFormatType format, string filePath)
        {
            ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));

            switch (format)
            {
                case FileSystemArchiveFormatType.MboxRd:
                case FileSystemArchiveFormatType.Mboxo:
                    // MboxRd and Mboxo share one parser, which is given the format to tell them
                    // apart.
                    return new MboxoBinaryParser(filePath, format);

                case FileSystemArchiveFormatType.MboxCl:
                case FileSystemArchiveFormatType.MboxCl2:
                    return new MboxClBinaryParser(filePath,format);

                case FileSystemArchiveFormatType.Eml:
                    return new EmlBinaryParser(filePath);

                default:
                    // Any other format value, including one added later, fails here before any
                    // file is opened.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
