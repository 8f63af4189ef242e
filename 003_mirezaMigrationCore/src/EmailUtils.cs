/*
 * Appends a list of uploaded document links to an email's plain-text and HTML bodies and rewrites
 * the stored raw MIME bytes to match. The message is first reloaded from its Rfc822Message bytes
 * and each body present is edited. The bytes are regenerated only if some body changed.
 */
using System.Collections.Generic;
using System.Text;
using mireza.Common;
using mireza.Migration.Core.LocalFileSystem;
using NLog;

namespace mireza.Migration.Core
{
    public class EmailUtils
    {
        // modify message body to insert URIs to migrated documents

        public static void ModifyMessagesWithDocumentUris(InternalMailMessage message,
            List<UploadedDocument> uploadedDocuments, DriveType driveType)
        {
            // A null or empty list leaves the message untouched, without even reparsing it.
            if (((uploadedDocuments == null) || (uploadedDocuments.Count == 0)))
            {
                return;
            }

            bool changes = false;

            message.SetFromMimeBytes(message.Rfc822Message);

            // Make plain text URIs...
            if (message.HasPlainTextBody())
            {
                var plainBody = new StringBuilder(message.GetPlainTextBody());

                plainBody.AppendLine();
                plainBody.AppendLine();
                // DriveType.Drive names Google Drive; every other value names SharePoint.
                plainBody.AppendLine(string.Format("Your attached files are now in your {0} account:",
                    ((driveType == DriveType.Drive) ? "Google Drive" : "SharePoint")));
                foreach (var uploadedDocument in uploadedDocuments)
                {
                    // Adds one line per document in list order, such as "report.pdf - URI: <uri>",
                    // after two blank lines.
                    plainBody.AppendLine(string.Format("{0} - URI: {1}", uploadedDocument.FileName,
                        uploadedDocument.DocumentUri));
                }
                plainBody.AppendLine();

                message.SetTextBody(plainBody.ToString());
                changes = true;
            }

            // Make HTML URIs...
            {
                if (message.HasHtmlBody())
                {
                    var htmlBody = message.GetHtmlBody();
                    var documentUris = new StringBuilder();
                    documentUris.Append(string.Format("Your attached files are now in your {0} account:",
                        (driveType == DriveType.Drive) ? "Google Drive" : "SharePoint"));
                    documentUris.Append("<ol class=\"bullet\">\r\n");

                    var prefix = string.Empty;
                    foreach (var uploadedDocument in uploadedDocuments)
                    {
                        // The first item gets no indent and later items get four spaces; file
                        // names are HTML-encoded before being placed in the anchor text.
                        documentUris.Append(prefix);
                        documentUris.Append(string.Format("<li><a href=\"{0}\">{1}</a></li>\r\n", uploadedDocument.DocumentUri,
                            System.Net.WebUtility.HtmlEncode(uploadedDocument.FileName)));
                        prefix = "    ";
                    }
                    documentUris.Append("</ol>");

                    // StringUtil.ModifyHtmlBody receives the whole list fragment and returns the
                    // body to store.
                    htmlBody = StringUtil.ModifyHtmlBody(htmlBody, documentUris);
                    message.SetHtmlBody(htmlBody);
                    changes = true;
                }

                // If neither body exists, Rfc822Message keeps its original bytes.
                if (changes)
                {
                    message.Rfc822Message = message.GetMimeBinary();
                }
            }
        }
    }
}
