/*
 * Base reader that rebuilds the master dictionary from a domain's history file using a
 * BinaryReader. The file holds a 4-byte item count followed by 16-byte records of id and size.
 * Each id is stored with its size and the byte offset of that size, which lets a size be
 * overwritten in place later. Every path through BuildMasterDictionaryFromFile initialises the
 * manager, so the manager is usable even when no file exists. FileCorruptionCheck and
 * InitialiseMasterDictionary are shared with the buffered subclass.
 */
using System;
using System.IO;
using System.Diagnostics;

using NLog;

using PoweredBy.MigrationStats.Processor.Interfaces;

namespace PoweredBy.MigrationStats.Processor
{
    public class MigratedItemFileReader : IMigratedItemFileReader
    {
        protected static readonly Logger _logger = LogManager.GetLogger("MigratedItemFileReader");

        protected readonly IMasterDictionaryManager _masterDictionaryManager;

        public MigratedItemFileReader(IMasterDictionaryManager masterDictionaryManager)
        {
            if (masterDictionaryManager == null)
            {
                throw new ArgumentNullException("masterDictionaryManager");
            }

            _masterDictionaryManager = masterDictionaryManager;
        }

        /* File Structure 
         * INT             - Total Item Count
         * BIGINT(8Bytes)  - Id
         * BIGINT(8Bytes)  - Size 
         * 
         * After the header the length should always be a multiple of 16
         */
        protected void FileCorruptionCheck(string domain, string filePath, int itemCount, long length)
        {
            // For 10 items, the expected length is 10 * 16 + 4 = 164 bytes.
            var fileLen = (itemCount * 16) + 4;

            if (fileLen != length)
            {
                _logger.Warn("File Corrupt {0} for Domain Migration: {1}.  Length: {2}, Should Be: {3}", filePath, domain, length, fileLen);
                // Setting the flag is the only effect here. The caller goes on loading, and the
                // flag stays set on the shared manager for later use.
                _masterDictionaryManager.FileCorrupt = true;
            }
        }

        /// <summary>Performance optimisation.
        /// Each bucket is created with the expected number of items per bucket plus extra capacity to prevent resizing.</summary>
        protected void InitialiseMasterDictionary(int itemCount = 0)
        {
            var itemsPerBucket = 0;

            if (itemCount > 0)
            {
                // Divides by 1000 to match the manager's bucket count. For example, 1500 items
                // gives ceil(1.5) = 2 per bucket.
                itemsPerBucket = (int)Math.Ceiling(itemCount / 1000.0);
            }

            _masterDictionaryManager.Initialise(itemsPerBucket);
        }

        /// <summary>
        /// Virtual so that the buffered subclass can replace the read loop.
        /// </summary>
        public virtual void BuildMasterDictionaryFromFile(string filePath, string domain)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath");
            }

            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("domain");
            }

            _logger.Debug("Initialise Dictionary for Domain Migration: {1}", filePath, domain);

            if (!File.Exists(filePath))
            {
                _logger.Debug("No File Exists at {0} for Domain Migration: {1}", filePath, domain);

                InitialiseMasterDictionary();
            }
            else
            {
                _logger.Debug("File Exists at {0} for Domain Migration: {1}", filePath, domain);

                int itemCount = 0;
                try
                {
                    using (var fileStream = File.OpenRead(filePath))
                    {
                        using (var binaryReader = new BinaryReader(fileStream))
                        {

                            var fileLength = binaryReader.BaseStream.Length;
                            // Tracks the byte offset at which the current record starts: 0 at
                            // first, then 4 once the header is read.
                            long currentPos = 0;

                            _logger.Debug("File Length {0} Bytes for Domain Migration: {1}", fileLength, domain);

                            if (fileLength > 0)
                            {
                                itemCount = binaryReader.ReadInt32();
                                currentPos += 4;
                                FileCorruptionCheck(domain, filePath, itemCount, fileLength);
                                InitialiseMasterDictionary(itemCount);
                                _logger.Debug("File Item Count {0} for Domain Migration: {1}", itemCount, domain);

                                //add the rest
                                for (; currentPos < fileLength; currentPos += 16)
                                {
                                    // A trailing fragment shorter than 16 bytes is skipped rather
                                    // than read, because reading it would run past the end of the
                                    // stream and throw.
                                    if (fileLength - currentPos >= 16)
                                    {
                                        var id = binaryReader.ReadInt64();
                                        var size = binaryReader.ReadInt64();

                                        try
                                        {
                                            // currentPos + 8 skips past the id to the size field.
                                            // The first record starts at 4, so its size sits at
                                            // 12.
                                            _masterDictionaryManager.Add(id, size, currentPos + 8);
                                        }
                                        catch
                                        {
                                            // Any exception from Add, typically one for a repeated
                                            // id, is logged and that record is dropped, so the
                                            // first occurrence is kept.
                                            _logger.Warn("Duplicate Key found for Migration Item: {0} for Domain Migration: {1}", id, domain);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A file of length zero is treated like a missing file: the
                                // buckets get the default capacity of 10000.
                                InitialiseMasterDictionary();
                            }

                            _logger.Debug("Loaded {0} File Items from {1} for Domain Migration: {2}", _masterDictionaryManager.Count(), filePath, domain);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with the file path and domain, then rethrown unchanged to
                    // the caller.
                    _logger.Error(ex, "Failed to Load File Items from {0} for Domain Migration: {1}", filePath, domain);
                    throw;
                }
            }

            _logger.Debug("Built Dictionary for Domain Migration: {1}", filePath, domain);
        }
    }
}
