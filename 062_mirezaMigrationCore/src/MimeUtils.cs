/*
 * Helpers that load raw MIME bytes into a Chilkat Mime object and walk its part tree depth-first.
 * They pull out the plain-text or HTML body, the first calendar part, or the attachments. Text and
 * HTML lookups share one recursive search that stops at the first part of the wanted type with
 * non-empty content, then decodes that part's body by its transfer encoding. The calendar and
 * attachment walks are separate recursions over child parts and take an already loaded object from
 * GetMimeObject.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Chilkat;
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Core
{
    public class MimeUtils
    {
        public MimeUtils()
        {
        }

        public static string GetMimePlainText(byte[] mimeBytes, List<KeyValuePair<string, string>> replacementPairs)
        {
            var mime = GetMimeObject(mimeBytes);
            return GetMimeContent(mime, MimeContentType.Text, replacementPairs);
        }

        public static string GetMimeHtml(byte[] mimeBytes, List<KeyValuePair<string, string>> replacementPairs)
        {
            var mime = GetMimeObject(mimeBytes);
            return GetMimeContent(mime, MimeContentType.Html, replacementPairs);
        }

        /// <summary>
        /// Creates a new object on each call, unlocks it and loads the bytes; the result is the
        /// tree the other helpers walk.
        /// </summary>
        public static Mime GetMimeObject(byte[] mimeBytes)
        {
            //convert the .eml into Chilkat Mime object
            var mime = new Chilkat.Mime();
            mime.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
            mime.LoadMimeBytes(mimeBytes);
            return mime;
        }

        /// <summary>
        /// Checks the current part first, then each child in order, and returns the first non-empty
        /// result. For a multipart/alternative message holding text/plain and then text/html, an
        /// Html request goes like this: the root matches neither type, child 0 is not HTML and has
        /// no children so it yields null, and child 1 returns its decoded HTML. A matching part
        /// with an empty body hands empty text to its parent, which skips it and keeps looking.
        /// </summary>
        private static string GetMimeContent(Mime mime, MimeContentType type, List<KeyValuePair<string, string>> replacementPairs)
        {
            // This guard serves the recursion as well as the public entry points; a null part ends
            // that branch with null.
            if (mime == null)
                return null;
            //If it is a plain text email return the content, otherwise traverse the parts
            if (type == MimeContentType.Text && mime.IsPlainText())
            {
                return DecodeAndReplaceContent(mime, replacementPairs);
            }
            if (type == MimeContentType.Html && mime.IsHtml())
            {
                return DecodeAndReplaceContent(mime, replacementPairs);
            }
            for (var i = 0; i < mime.NumParts; i++)
            {
                var plainText = GetMimeContent(mime.GetPart(i), type, replacementPairs);
                if (!string.IsNullOrEmpty(plainText))
                {
                    return plainText;
                }
            }

            return null;
        }

        /// <summary>
        /// Only child parts are tested, never the object passed in, so a message whose root is
        /// itself text/calendar yields null. The content-type comparison is exact and
        /// case-sensitive, and the first match in depth-first order wins. Unlike the text search,
        /// an empty decoded body is returned as it is.
        /// </summary>
        public static string GetAppointmentContent(Mime mime)
        {
            for (var i = 0; i < mime.NumParts; i++)
            {
                var part = mime.GetPart(i);
                if ("text/calendar".Equals(part.ContentType))
                {
                    string content = part.GetBodyDecoded();
                    return content;
                }
                var plainText = GetAppointmentContent(part);
                if (plainText != null)
                {
                    return plainText;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects parts whose disposition is exactly "attachment", in depth-first order. It also
        /// recurses into those parts, so any nested attachments follow their container. The result
        /// is an empty list, never null, when nothing matches.
        /// </summary>
        public static List<ItemAttachment> GetAttachments(Mime mime)
        {
            var attachments = new List<ItemAttachment>();
            for (var i = 0; i < mime.NumParts; i++)
            {
                var partOfMime = mime.GetPart(i);
                if ("attachment".Equals(partOfMime.Disposition))
                {
                    // The filename comes from the Content-Disposition header. When it is missing
                    // or empty, the name falls back to "attachment", so several results can share
                    // that name.
                    var fileName = partOfMime.GetHeaderFieldAttribute("content-Disposition", "filename");
                    var content = partOfMime.GetBodyBinary();
                    if (content != null)
                    {
                        attachments.Add(new ItemAttachment
                        {
                            Content = content,
                            FileName = string.IsNullOrEmpty(fileName) ? "attachment" : fileName,
                            IsInline = false
                        });
                    }
                }
                //call it recursively to check if the inner parts have attachments
                var tmp = GetAttachments(partOfMime);
                if (tmp != null && tmp.Count > 0)
                {
                    attachments.AddRange(tmp);
                }
            }

            return attachments;
        }

        /// <summary>
        /// Reads the raw, still-encoded body and decodes it according to the
        /// Content-Transfer-Encoding header, matched without regard to case. Base64 is always read
        /// as UTF-8, whatever the declared charset. Replacement pairs are passed along only on the
        /// quoted-printable path. Any other or missing encoding, such as 7bit, returns the body
        /// unchanged.
        /// </summary>
        private static string DecodeAndReplaceContent(Chilkat.Mime mime, List<KeyValuePair<string, string>> replacementPairs)
        {
            string content = mime.GetEntireBody();
            var encoding = mime.GetHeaderField("Content-Transfer-Encoding");

            if (!string.IsNullOrEmpty(encoding))
            {
                if (encoding.Equals("base64", StringComparison.InvariantCultureIgnoreCase))
                {
                    content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
                }
                else if (encoding.Equals("quoted-printable", StringComparison.InvariantCultureIgnoreCase))
                {
                    content = StringUtil.DecodeQuotedPrintable(content, null, replacementPairs);
                }
            }

            return content;
        }
    }
}
