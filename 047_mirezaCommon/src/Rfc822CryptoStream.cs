/*
 * Passes an RFC 822 message through to the base crypto stream while optionally hashing the input,
 * rewriting message-ID style headers, collecting header values and watching for attachment
 * disposition lines. Write feeds bytes into a line buffer, and PreProcess keeps each header line
 * together with its whitespace-started continuation lines. When the next line begins, PreProcess
 * hands the finished unit to CheckBufferedDataAndFlushIfRequired, which writes it on. When that
 * check returns false the stream switches to pass-through, and later bytes go straight to the
 * base. Unfinished units carry over between Write calls until CompleteWrite or Dispose flushes
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace mireza.Common
{
    /// <summary>
    /// Stream for processing eml files.  stops reading once the attachment is reached
    /// </summary>
    public class Rfc822CryptoStream : ResettableCryptoStream, IDisposable
    {
        /// <summary>
        /// Holds the current unit: a header line, any folded continuation lines and its trailing
        /// line breaks. It persists across Write calls and is emptied after each check, by
        /// CompleteWrite, or after the switch to pass-through.
        /// </summary>
        private readonly MemoryStream _lineBuffer = new MemoryStream(2048);
        /// <summary>
        /// Header values keyed case-insensitively, so "Subject" and "subject" lines share one list;
        /// repeated headers append rather than replace.
        /// </summary>
        private readonly Dictionary<string, List<string>> _head = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards the one-time finalisation of the source hash in GetSourceHash.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly bool _modifyMessageIds;
        private readonly bool _retainHeaders;
        private readonly bool _findAttachments;
        /// <summary>
        /// Fed every byte given to Write before any rewriting, so the source hash covers the input
        /// rather than what reaches the base stream.
        /// </summary>
        private HashAlgorithm _hashAlgorithm;
        private bool _hasAttachments;
        private bool _hasModifications;
        /// <summary>
        /// Once set, Write forwards all later bytes to the base stream without scanning.
        /// </summary>
        private bool _passThrough;
        /// <summary>
        /// Set as soon as the buffered unit ends in a blank line, before that unit has been
        /// checked.
        /// </summary>
        private bool _headerEndReached;
        /// <summary>
        /// Set only when the unit ending in the blank line is checked; from then on message-ID
        /// rewriting and header capture stop.
        /// </summary>
        private bool _headerComplete;
        private bool _disposed;
        private string _sourceHash;

        public Rfc822CryptoStream(Stream stream, FileHashType sourceType = FileHashType.None, FileHashType destinationType = FileHashType.None, bool modifyMessageIds = false, bool findAttachments = false, bool retainHeaders = false) : base(stream, sourceType, destinationType)
        {
            _modifyMessageIds = modifyMessageIds;
            _findAttachments = findAttachments;
            _retainHeaders = retainHeaders;
            InitialiseHashAlgorithm(sourceType);
        }

        public Rfc822CryptoStream(string filePath, FileHashType sourceType = FileHashType.None, FileHashType destinationType = FileHashType.None, BackingFileOperation backingFileOperation = BackingFileOperation.Delete, bool modifyMessageIds = false, bool findAttachments = false, bool retainHeaders = false) : base(filePath, sourceType, destinationType, backingFileOperation)
        {
            _modifyMessageIds = modifyMessageIds;
            _findAttachments = findAttachments;
            _retainHeaders = retainHeaders;
            InitialiseHashAlgorithm(sourceType);
        }

        /// <summary>
        /// This overload never initialises the hash algorithm, so Write does no hashing and
        /// GetSourceHash returns an empty string.
        /// </summary>
        public Rfc822CryptoStream(string filePath, AesManaged aes, int randomBlock, BackingFileOperation backingFileOperation = BackingFileOperation.Delete, bool modifyMessageIds = false, bool findAttachments = false, bool retainHeaders = false) : base(filePath, aes, randomBlock, backingFileOperation)
        {
            _modifyMessageIds = modifyMessageIds;
            _findAttachments = findAttachments;
            _retainHeaders = retainHeaders;
        }

        public Rfc822CryptoStream(string filePath, AesManaged aes, int randomBlock, FileHashType sourceType = FileHashType.None, FileHashType destinationType = FileHashType.None, BackingFileOperation backingFileOperation = BackingFileOperation.Delete, bool modifyMessageIds = false, bool findAttachments = false, bool retainHeaders = false) : base(filePath, aes, randomBlock, sourceType, destinationType, backingFileOperation)
        {
            _modifyMessageIds = modifyMessageIds;
            _findAttachments = findAttachments;
            _retainHeaders = retainHeaders;
            InitialiseHashAlgorithm(sourceType);
        }

        /// <summary>
        /// Written into the output just before each '&gt;' of a matched message-ID header.
        /// </summary>
        private static readonly byte[] _messageIdSuffix = Encoding.ASCII.GetBytes(".zenrovo");

        /// <summary>
        /// Matched case-insensitively against the start of a buffered unit; a folded header is
        /// matched once as a whole.
        /// </summary>
        private static readonly List<byte[]> _httpMessageId = new List<byte[]> { Encoding.ASCII.GetBytes("Message-ID:"), Encoding.ASCII.GetBytes("References:"), Encoding.ASCII.GetBytes("In-Reply-To:") };
        
        /// <summary>
        /// Matched at the start of a unit, case-insensitively, with exactly one space after the
        /// colon as written here.
        /// </summary>
        private static readonly List<byte[]> _attachmentHeaders = new List<byte[]> { Encoding.ASCII.GetBytes("Content-Disposition: attachment"), Encoding.ASCII.GetBytes("Content-Disposition: inline") };

        public Dictionary<string, List<string>> Headers => _head;

        public bool HasModifications => _hasModifications;

        private void SetHasModifications(bool value) => _hasModifications = value;

        public bool HasAttachments => _hasAttachments;

        private void FoundAttachments(bool value) => _hasAttachments = value;

        private void InitialiseHashAlgorithm(FileHashType hashType) => _hashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(hashType);

        /// <summary>
        /// Runs only once. CompleteWrite writes through the base stream, so it must run before
        /// base.Dispose to flush the pending unit.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            CompleteWrite();
            _lineBuffer.Dispose();
            base.Dispose();
            _disposed = true;
        }

        /// <summary>
        /// On the first call the hash is finalised with an empty final block and cached. The
        /// conversion requested on that first call fixes the format that later calls return.
        /// </summary>
        public override string GetSourceHash(HashConversion hashConversion = HashConversion.ByteArrayString)
        {
            if (_hashAlgorithm == null)
            {
                return string.Empty;
            }

            lock (_lockObject)
            {
                if (_sourceHash == null)
                {
                    _hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
                    switch (hashConversion)
                    {
                        case HashConversion.Base64:
                            _sourceHash = Convert.ToBase64String(_hashAlgorithm.Hash);
                            break;

                        default:
                            _sourceHash = StringUtil.ByteArrayToString(_hashAlgorithm.Hash);
                            break;
                    }
                }
            }

            return _sourceHash;
        }

        /// <summary>
        /// Writes the pending unit as is, without message-ID rewriting, header capture or
        /// attachment checks. An example is a last header line with no trailing line break.
        /// </summary>
        public void CompleteWrite()
        {
            long length = _lineBuffer.Length;
            if (length <= 0L)
            {
                return;
            }

            byte[] data = _lineBuffer.GetBuffer();
            base.Write(data, 0, (int)length);
            _lineBuffer.SetLength(0L);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_hashAlgorithm != null)
            {
                _hashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
            }

            // With none of the three options set, scanning is skipped entirely.
            if (_passThrough || !_modifyMessageIds && !_findAttachments && !_retainHeaders)
            {
                base.Write(buffer, offset, count);
                return;
            }

            int processed = PreProcess(buffer, offset, count);
            // Still scanning, so every byte was either buffered or already written, and nothing
            // remains to write.
            if (!_passThrough)
            {
                return;
            }

            // PreProcess has already written the byte that triggered the switch and counted it in
            // processed. Example: count 100 with the switch at index 40 gives processed 41, so the
            // last 59 bytes are written here.
            byte[] data = buffer;
            int position = offset + processed;
            int remaining = count - processed;
            base.Write(data, position, remaining);
            _lineBuffer.SetLength(0L);
        }

        /// <summary>
        /// Returns the number of bytes consumed. Scanning stops early only when a check asks for
        /// pass-through.
        /// </summary>
        private int PreProcess(byte[] buffer, int offset, int count)
        {
            var processed = 0;
            byte current;
            // This flag is local to one call. IsCrLfAtTail catches a line break buffered by an
            // earlier Write.
            var lineEnded = false;
            for (var index = 0; index < count; index++)
            {
                current = buffer[index + offset];
                processed++;
                switch (current)
                {
                    // Line breaks never trigger a check themselves. The check waits for the first
                    // byte of the next line, so a continuation line can still join the unit.
                    case 13:
                    case 10:
                        _lineBuffer.WriteByte(current);
                        lineEnded = true;
                        // Example: a buffer ending "To: a\r\n\r\n" marks the end of the header
                        // block.
                        if (!_headerEndReached && IsDoubleCrlfAtTail(_lineBuffer.GetBuffer(), (int)_lineBuffer.Length))
                        {
                            _headerEndReached = true;
                        }

                        continue;
                    // A space or tab after a line break folds into the current unit. Once the
                    // blank line is buffered but not yet checked, it falls through so the first
                    // body byte is not folded into the header.
                    case 32:
                    case 9:
                        if (_headerEndReached && !_headerComplete)
                        {
                            break;
                        }

                        _lineBuffer.WriteByte(current);
                        lineEnded = false;
                        continue;
                }

                // Any other byte after a line break closes the buffered unit and starts a new one.
                if (lineEnded || IsCrLfAtTail(_lineBuffer))
                {
                    if (!CheckBufferedDataAndFlushIfRequired(_lineBuffer.GetBuffer(), (int)_lineBuffer.Length))
                    {
                        // The current byte is not in the line buffer, so it is written directly
                        // here; processed already counts it.
                        _passThrough = true;
                        base.Write(buffer, index + offset, 1);
                        break;
                    }
                    _lineBuffer.SetLength(0L);
                }

                _lineBuffer.WriteByte(current);
                lineEnded = false;
            }

            return processed;
        }

        /// <summary>
        /// Returns true to keep scanning and false to switch Write to pass-through.
        /// </summary>
        private bool CheckBufferedDataAndFlushIfRequired(byte[] buffer, int length)
        {
            var isModified = false;
            // Message-ID rewriting and header capture apply only up to and including the unit that
            // ends with the blank line.
            if (!_headerComplete)
            {
                if (_modifyMessageIds)
                {
                    isModified = CheckForUnusualMessageIds(buffer, length);
                }

                if (_retainHeaders)
                {
                    GetHeaderValue(buffer, length);
                }

                // A unit ending in a blank line closes the header block, e.g. "Date: x\r\n\r\n".
                _headerComplete = IsDoubleCrlfAtTail(buffer, length);
            }

            if (_findAttachments)
            {
                CheckForAttachments(buffer, length);
            }

            // if we haven't chosen this block to be modified, write what we have to the file so we aren't caching the file in memory
            if (!isModified)
            {
                base.Write(buffer, 0, length);
            }

            // Without an attachment search, the stream stops scanning as soon as the header block
            // is complete.
            if (!_findAttachments && _headerComplete)
            {
                return false;
            }
            // if we are checking for attachments and we have finished with the main header then stop reading if we found attachments
            return !(_headerComplete && FoundAllRequestedAttachment());
        }

        /// <summary>
        /// Returns true when it has written the unit itself, so the caller must not write it again.
        /// Example: "Message-ID: &lt;a@b&gt;\r\n" is written as "Message-ID: &lt;a@b", then the
        /// suffix, then "&gt;\r\n".
        /// </summary>
        private bool CheckForUnusualMessageIds(byte[] buffer, int length)
        {
            var handled = false;
            foreach (var header in _httpMessageId)
            {
                if (!buffer.AsciiBytesStartsWith(0, length, header, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Copies the unit byte by byte and inserts the suffix before every '>' it meets,
                // including each ID in a folded References list.
                for (var index = 0; index < length; index++)
                {
                    if (buffer[index] == 62)
                    {
                        var suffix = new byte[_messageIdSuffix.Length];
                        Buffer.BlockCopy(_messageIdSuffix, 0, suffix, 0, _messageIdSuffix.Length);
                        base.Write(suffix, 0, suffix.Length);
                        SetHasModifications(true);
                    }

                    var position = index;
                    var size = 1;
                    base.Write(buffer, position, size);
                }

                // Only the first matching header name is applied to a unit.
                handled = true;
                break;
            }

            return handled;
        }

        /// <summary>
        /// Units in the header or in body parts can set the flag, and nothing here clears it again.
        /// </summary>
        private void CheckForAttachments(byte[] buffer, int length)
        {
            foreach (var header in _attachmentHeaders)
            {
                if (!buffer.AsciiBytesStartsWith(0, length, header, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                FoundAttachments(true);
                break;
            }
        }

        /// <summary>
        /// Splits at the first colon and trims both sides. Example: "Subject: Hi\r\n" gives name
        /// "Subject" and value "Hi". Folded values keep their inner line breaks, and units without
        /// a colon are ignored.
        /// </summary>
        private void GetHeaderValue(byte[] buffer, int length)
        {
            var line = Encoding.UTF8.GetString(buffer, 0, length);
            var separatorIndex = line.IndexOf(':');
            if (separatorIndex == -1)
            {
                return;
            }

            var name = line.Substring(0, separatorIndex).Trim();
            var value = line.Substring(separatorIndex + 1).Trim();
            List<string> values;

            if (_head.TryGetValue(name, out values))
            {
                values.Add(value);
            }
            else
            {
                _head.Add(name, new List<string> { value });
            }
        }

        private bool FoundAllRequestedAttachment() => _findAttachments && HasAttachments;

        /// <summary>
        /// True when the buffer ends in "\n\n", "\r\r" or "\r\n\r\n"; a single "\r\n" is not
        /// enough.
        /// </summary>
        private static bool IsDoubleCrlfAtTail(byte[] buffer, int length)
        {
            if (length > 1)
            {
                if (buffer[length - 1] == '\n' && buffer[length - 2] == '\n')
                {
                    return true;
                }

                if (buffer[length - 1] == '\r' && buffer[length - 2] == '\r')
                {
                    return true;
                }
            }

            if (length > 3 && buffer[length - 1] == '\n' && buffer[length - 2] == '\r' && buffer[length - 3] == '\n' && buffer[length - 4] == '\r')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks only at the last buffered byte, so any unit ending in CR or LF counts as ended.
        /// </summary>
        private static bool IsCrLfAtTail(MemoryStream stream)
        {
            if (stream.Length < 1L)
            {
                return false;
            }

            var data = stream.GetBuffer();
            var last = data[stream.Length - 1L];
            return last == '\r' || last == '\n';
        }
    }
}
