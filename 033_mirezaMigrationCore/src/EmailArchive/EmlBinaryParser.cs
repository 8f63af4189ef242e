/*
 * Treats a single .eml file as a one-message archive behind the mailbox parser interface: the
 * first GetNextEmail call copies the whole file into outStream, and every later call writes
 * nothing.
 */
namespace mireza.Migration.Core.EmailArchive
{
    using System;
    using System.Collections.Generic;
    using NLog;
    using mireza.Common;
    using System.IO;

    public class EmlBinaryParser : MboxBinaryParser
    {
        #region Fields

        bool _done = false;

        #endregion //Fields

        #region Constructors 

        public EmlBinaryParser(string fileName)
            : base(string.Empty)
        {
            _fileName = fileName;
        }

        #endregion //Constructors

        #region Methods

        public override void GetNextEmail(Stream outStream, out string identifier)
        {
            // No identifier is ever supplied.
            identifier = null;
            if (_done)
                return;
            string ext = _fileName.GetExtensionSafe();
            if (".eml".Equals(ext, StringComparison.OrdinalIgnoreCase))
            {
                using (var emlStream = System.IO.File.Open(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    emlStream.CopyTo(outStream);
                }
            }
            // Set even for non-.eml files, so those yield no message.
            _done = true;
        }

        #endregion //Methods
    }
}
