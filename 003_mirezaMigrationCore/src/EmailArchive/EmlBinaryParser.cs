/*
 * Treats a single .eml file as a one-message archive: the first GetNextEmail returns the whole
 * file's bytes and every later call returns null. A file whose extension is not eml, compared
 * case-insensitively, yields null from the first call too. The identifier is always null.
 */
using mireza.Common;
using NLog;
using System;
using Pri.LongPath;

namespace mireza.Migration.Core.EmailArchive
{
    public class EmlBinaryParser : MboxBinaryParser
    {
        private static readonly Logger _logger = LogManager.GetLogger("EmlBinaryParser");
        private bool _readAll;

        public EmlBinaryParser(string fileName) : base(string.Empty)
        {
            _fileName = fileName;
        }

        public override byte[] GetNextEmail(out string identifier)
        {
            identifier = null;

            if (_readAll)
            {
                return null;
            }

            String ext = StringUtil.GetExtensionSafe(_fileName);
            byte[] result = null;

            if ("eml".Equals(ext, StringComparison.OrdinalIgnoreCase))
            {
                result = File.ReadAllBytes(_fileName);
            }

            _readAll = true;

            return result;
        }
    }
}
