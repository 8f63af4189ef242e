/*
 * Implements the IMAP contract with a connection test that opens, logs into and closes a session,
 * and a folder list written as text after a leading Success line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Chilkat;
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.MigrationInterface
{
    public class ImapService : IImapService
    {
        /// <summary>
        /// Returns true only when both Connect and Login with the configured test account succeed.
        /// </summary>
        public bool TestImapConnection(Configuration config)
        {
            ThrowIf.Argument.IsNull(config, "config");

            var result = false;

            using (var imap = new ImapWrapper())
            {
                imap.UnlockComponent("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
                imap.PeekMode = true;
                imap.Ssl = config.ImapSSL;
                imap.Port = config.ImapServerPort;
                imap.ConnectTimeout = config.ImapServerConnectTimeout;
                imap.ReadTimeout = config.ImapServerReadTimeout;
                var success = imap.Connect(config.ImapServerAddress);

                if (success)
                {
                    success = imap.Login(config.ImapTestName, config.ImapTestPassword);

                    if (success)
                    {
                        imap.Logout();

                        result = true;
                    }

                    // Disconnect runs after any successful connect, whether or not login worked;
                    // the using block then disposes the wrapper.
                    imap.Disconnect();
                }
            }

            return result;
        }

        public Stream GenerateImapFolderStream(List<string> folderList)
        {
            ThrowIf.Argument.IsNull(folderList, "folderList");

            // For INBOX and Sent the text is Success, newline, INBOX, newline, Sent; an empty list
            // gives Success followed by a newline.
            var folderListString = "Success" + Environment.NewLine;
            folderListString += string.Join(Environment.NewLine, folderList);

            var stream = new MemoryStream();
            // The writer is flushed but not disposed, because disposing it would close the
            // MemoryStream; rewinding to 0 lets the caller, who owns the stream, read from the
            // start.
            var writer = new StreamWriter(stream);
            writer.Write(folderListString);
            writer.Flush();
            stream.Position = 0;

            return stream;
        }
    }
}
