using System.IO;

using NLog;

namespace mireza.Migration.Core.EmailArchive;

/// <summary>
/// Binary parser for .eml files.
/// </summary>
/// <seealso cref="MboxBinaryParser" />
public class EmlBinaryParser : MboxBinaryParser
{
    private static readonly Logger _logger = LogManager.GetLogger(InfoTexts.CLASS_EMLPARSER);
    private bool _isParsed = false;

    /// <summary>Initializes a new instance of the <see cref="EmlBinaryParser"/> class.</summary>
    /// <param name="fileName">Name of the file.</param>
    public EmlBinaryParser(string fileName) : base(string.Empty)
    {
        // The base class gets an empty name and the real path is stored here, so the base class
        // never opens the file itself.
        this._fileName = fileName;
    }

    /// <summary>
    /// Gets the next email from the file to an enveloped output stream.
    /// </summary>
    /// <param name="outStream">MSG as stream of bytes</param>
    /// <param name="identifier">Mail Id of the email</param>
    public override void GetNextEmail(Stream outStream, out string identifier)
    {
        identifier = null;
        if (this._isParsed)
        {
            return;
        }

        // Only files with the eml extension, compared without regard to case, are copied. Any
        // other file yields an empty stream and a null identifier.
        if (InfoTexts.PATH_FILE_EXTENSION_EML.Equals(
          Common.StringUtil.GetExtensionSafe(this._fileName), System.StringComparison.OrdinalIgnoreCase))
        {
            using FileStream fs = Pri.LongPath.File.Open(this._fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            fs.CopyTo(outStream);
        }
        // Each instance yields at most one message. Later calls return immediately with a null
        // identifier.
        this._isParsed = true;
    }
}
