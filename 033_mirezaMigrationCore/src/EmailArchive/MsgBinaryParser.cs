/*
 * Treats a single .msg file as a one-message archive. The base gets an empty name, so it opens no
 * stream and chooses no encoding. The first call converts the file to MIME and writes it. Every
 * call sets _parsingDone, so later calls write nothing and return a null identifier, as do files
 * without the msg extension.
 */
using System.IO;
using Independentsoft.Msg;
using NLog;
using File = System.IO.File;
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Core.EmailArchive
{
  public class MsgBinaryParser : MboxBinaryParser
  {
    public MsgBinaryParser(string fileName) : base(string.Empty)
    {
      _fileName = fileName;
    }

    private static readonly Logger Log = LogManager.GetLogger(nameof(MsgBinaryParser));

    private bool _parsingDone = false;

    public override void GetNextEmail(Stream outStream, out string identifier)
    {
      identifier = null;

      if (this._parsingDone)
      {
        return;
      }

      if ("msg".Equals(_fileName.GetExtensionSafe(), System.StringComparison.OrdinalIgnoreCase))
      {
        //path can be really long, so we use file from long path
        using (FileStream stream = File.Open(_fileName, FileMode.Open))
        {
          Message message = new Message(stream);
          Independentsoft.Email.Mime.Message mimeMessage = MsgUtil.ConvertToMime(message);
          mimeMessage.Save(outStream);
        }
      }

      this._parsingDone = true;
    }
  }
}
