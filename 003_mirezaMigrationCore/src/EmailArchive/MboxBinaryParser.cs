namespace mireza.Migration.Core.EmailArchive
{
    using System;
    using System.IO;
    using System.Text;

    using CharDetSharp.UniversalCharDet;

    /// <summary>
    /// The mbox parser. Parses multiple mail messages stored in a single mbox, with from header.
    /// </summary>
    public abstract class MboxBinaryParser : IDisposable
    {
        /// <summary>
        /// The quote.
        /// </summary>
        public const string Quote = ">";

        /// <summary>
        /// The separator.
        /// </summary>
        public const string Separator = "From ";

        /// <summary>
        /// The content length field.
        /// </summary>
        public const string ContentLengthField = "Content-Length:";

        /// <summary>
        /// The new line.
        /// </summary>
        public const string NewLine = "\n";

        /// <summary>
        /// The file name.
        /// </summary>
        protected string _fileName;

        /// <summary>
        /// The next mail item identifier.
        /// </summary>
        protected string _nextMailItemIdentifier;

        /// <summary>
        /// The binary content length.
        /// </summary>
        private byte[] _binaryContentLength;

        /// <summary>
        /// The binary line break.
        /// </summary>
        private byte[] _binaryLineBreak;

        /// <summary>
        /// The binary quote.
        /// </summary>
        private byte[] _binaryQuote;

        /// <summary>
        /// The binary separator.
        /// </summary>
        private byte[] _binarySeparator;

        /// <summary>
        /// The mbox o replace from.
        /// </summary>
        private byte[] _mboxoReplaceFrom;

        /// <summary>
        /// The mbox stream.
        /// </summary>
        protected Stream MboxStream;

        /// <summary>
        /// The encoding.
        /// </summary>
        public Encoding Encoding;

        /// <summary>
        /// Gets the next email from the mbox.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns></returns>
        public abstract byte[] GetNextEmail(out string identifier);

        /// <summary>
        /// Initializes a new instance of the <see cref="MboxBinaryParser"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        protected MboxBinaryParser(string fileName)
        {
            // A null or empty name leaves the stream and encoding null, so any later read or
            // byte-marker property throws.
            if (!string.IsNullOrEmpty(fileName))
            {
                this._fileName = fileName;
                this.Encoding = GetEncoding(fileName);
                this.MboxStream = Pri.LongPath.File.OpenRead(fileName);
            }
        }

        protected MboxBinaryParser(Stream stream, string encoding=null)
        {
            if (stream != null)
            {
                // A named encoding skips detection. Otherwise detection seeks, so the stream must
                // support seeking.
                Encoding = encoding == null ? GetEncoding(stream) : Encoding.GetEncoding(encoding);
                MboxStream = stream;
            }
        }

        /// <summary>
        /// Gets the binary content length.
        /// </summary>
        protected byte[] BinaryContentLength => this._binaryContentLength ?? (this._binaryContentLength = this.Encoding.GetBytes(ContentLengthField));

        /// <summary>
        /// Gets the binary line break.
        /// </summary>
        protected byte[] BinaryLineBreak => this._binaryLineBreak ?? (this._binaryLineBreak = this.Encoding.GetBytes(NewLine));

        /// <summary>
        /// Gets the binary quote.
        /// </summary>
        protected byte[] BinaryQuote => this._binaryQuote ?? (this._binaryQuote = this.Encoding.GetBytes(Quote));

        /// <summary>
        /// Gets the binary separator.
        /// </summary>
        protected byte[] BinarySeparator => this._binarySeparator ?? (this._binarySeparator = this.Encoding.GetBytes(Separator));

        /// <summary>
        /// Gets the mboxo replace from.
        /// </summary>
        public byte[] MboxoReplaceFrom => this._mboxoReplaceFrom ?? (this._mboxoReplaceFrom = this.Encoding.GetBytes(">From "));

        /// <summary>
        /// Strips identifier markers
        /// </summary>
        /// <param name="bytes">
        /// The bytes.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        protected string CleanIdentifier(byte[] bytes)
        {
            // Always decoded as UTF-8 regardless of the detected Encoding; every occurrence of
            // "From " is removed, not just the leading one.
            var identifier = Encoding.UTF8.GetString(bytes);
            if (!string.IsNullOrEmpty(identifier))
            {
                return identifier.Replace(Separator, string.Empty);
            }

            return null;
        }

        /// <summary>
        /// Dispose stream
        /// </summary>
        public void Dispose()
        {
            if (MboxStream != null)
            {
                MboxStream.Dispose();
            }
        }

        /// <summary>
        /// Gets the encoding.
        /// </summary>
        /// <param name="filename">
        /// The filename.
        /// </param>
        /// <returns>
        /// The <see cref="Encoding"/>.
        /// </returns>
        public static Encoding GetEncoding(string filename)
        {
            // Only the first 1024 bytes are sampled, and only single-byte charsets are probed, so
            // a file whose first block is plain ASCII yields whatever the prober reports for
            // ASCII.
            ICharSetProber cdet = new SBCSGroupProber();

            using (var stream = Pri.LongPath.File.OpenRead(filename))
            {
                byte[] buffer = new byte[1024];
                if (stream.Read(buffer, 0, buffer.Length) > 0)
                    cdet.HandleData(buffer);
            }

            return cdet.CharSet;
        }

        public static Encoding GetEncoding(Stream stream)
        {
            ICharSetProber cdet = new SBCSGroupProber();

            // Rewinds both before and after sampling, so parsing starts at the beginning
            // regardless of where the stream was positioned.
            stream.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[1024];
            if (stream.Read(buffer, 0, buffer.Length) > 0)
                cdet.HandleData(buffer);

            stream.Seek(0, SeekOrigin.Begin);

            return cdet.CharSet;
        }
    }
}
