/*
 * Appends links to uploaded documents to a mail message's plain-text and HTML bodies, under a
 * heading naming the destination platform. The message is reloaded from its Rfc822Message bytes,
 * each body that exists is edited, and if either changed the rebuilt MIME is stored back into
 * Rfc822Message. The class also exposes the date of a Chilkat email.
 */
using System;
using System.Collections.Generic;
using System.Text;

using mireza.Common;

using Chilkat;

using MelveVia.Grpc.Common.Models;

using NLog;

namespace mireza.Migration.Core
{
    public class EmailUtils
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public EmailUtils() { }

        #region Chilkat Email handling

        public static System.DateTime GetEmailDateTimeFromChilkat(Chilkat.Email email, bool local)
        {
            return email.EmailDate;
        }

        #endregion


        /// <summary>
        /// Returns early for a null or empty list, leaving the message untouched.
        /// </summary>
        public static void ModifyMessagesWithDocumentUris(IInternalMailMessage message, List<UploadedDocument> uploadedDocuments, DriveType driveType)
        {
            if (uploadedDocuments == null || uploadedDocuments.Count == 0)
            {
                return;
            }

            StringBuilder builder;

            bool replace = false;

            // Reloading from the stored raw bytes makes the edits apply to the current message
            // content.
            message.SetFromMimeBytes(message.Rfc822Message);

            // Plain text gets two blank lines, a heading, one "Document : name Link : uri" line
            // per document, then a final blank line, all with CRLF endings.
            if (message.HasPlainTextBody())
            {
                builder = new StringBuilder(message.GetPlainTextBody());

                builder.AppendWindowsEndOfLine();
                builder.AppendWindowsEndOfLine();

                builder.AppendWindowsEndOfLine($"{DestinationPlatformString(driveType)} Documents associated with this email");

                foreach (var x in uploadedDocuments)
                {
                    builder.AppendWindowsEndOfLine($"Document : {x.FileName} Link : {x.DocumentUri}");
                }

                builder.AppendWindowsEndOfLine();

                message.SetTextBody(builder.ToString(), "plain");

                replace = true;
            }

            if (message.HasHtmlBody())
            {
                var mailitemBody = message.GetHtmlBody();

                builder = new StringBuilder();

                // The HTML form is a bold heading followed by a bulleted list with one link per
                // document.
                builder.Append($"<br></br><b>{DestinationPlatformString(driveType)} Documents associated with this email</b>");
                builder.Append($"<ul>");

                string seperator = string.Empty;

                foreach (var x in uploadedDocuments)
                {
                    // The separator is empty for the first item and "<br/>" afterwards, so breaks
                    // appear only between items; file names are HTML-encoded.
                    builder.Append(seperator);
                    builder.Append($"<li><a href=\"{x.DocumentUri}\">{System.Net.WebUtility.HtmlEncode(x.FileName)}</a></li>");

                    seperator = "<br/>";
                }

                builder.Append("</ul>");

                // StringUtil.ModifyHtmlBody combines the built fragment with the existing body.
                mailitemBody = StringUtil.ModifyHtmlBody(mailitemBody, builder);

                message.SetHtmlBody(mailitemBody);

                replace = true;
            }

            // The raw bytes are rewritten only when at least one body was changed.
            if (replace)
            {
                message.Rfc822Message = message.GetMimeBinary();
            }
        }

        /// <summary>
        /// Maps the five listed drive types to display labels; any other value falls back to
        /// "Google".
        /// </summary>
        private static string DestinationPlatformString(DriveType driveType)
        {
            var destinationPlatform = "Google";

            switch (driveType)
            {
                case DriveType.GoogleDrive:
                    destinationPlatform = "Google";
                    break;
                case DriveType.OneDrive:
                    destinationPlatform = "OneDrive";
                    break;
                case DriveType.Azure:
                    destinationPlatform = "Azure Blob";
                    break;
                case DriveType.GoogleStorage:
                    destinationPlatform = "Google Storage";
                    break;
                case DriveType.Amazon:
                    destinationPlatform = "Amazon";
                    break;
            }

            return destinationPlatform;
        }
    }
}
