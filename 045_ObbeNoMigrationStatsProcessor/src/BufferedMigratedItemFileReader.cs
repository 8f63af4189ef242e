/*
 * Loads the migrated-item history file into the shared master dictionary, as the base reader does,
 * but reads the record area in 4096-byte blocks instead of through a BinaryReader. After the
 * arguments are checked, a missing or empty file gives an empty dictionary. Otherwise the 4-byte
 * item count sizes the buckets and is checked against the file length. Then each 16-byte id/size
 * record is added along with the byte offset of its size field.
 */
using System;
using System.IO;
using System.Diagnostics;
using NLog;
using PoweredBy.MigrationStats.Processor.Interfaces;

namespace PoweredBy.MigrationStats.Processor
{
    public class BufferedMigratedItemFileReader : MigratedItemFileReader
    {
        public BufferedMigratedItemFileReader(IMasterDictionaryManager masterDictionaryManager)
            : base(masterDictionaryManager)
        {
        }

        /// <summary>
        /// Unlike the base method, this method neither catches nor logs exceptions from opening or
        /// reading the file, so they reach the caller directly.
        /// </summary>
        public override void BuildMasterDictionaryFromFile(string filePath, string domain)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath");
            }

            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("domain");
            }

            _logger.Debug("Build Dictionary for Domain Migration: {1}", filePath, domain);

            if (!File.Exists(filePath))
            {
                _logger.Debug("No File Exists at {0} for Domain Migration: {1}", filePath, domain);

                InitialiseMasterDictionary();
            }
            else
            {
                _logger.Debug("File Exists at {0} for Domain Migration: {1}", filePath, domain);

                var stopwatch = Stopwatch.StartNew();
                int itemCount = 0;
                
                using (var fileStream = File.OpenRead(filePath))
                {
                    var fileLength = fileStream.Length;                    

                    if (fileLength > 0)
                    {
                        var headerBuffer = new byte[4];
                        fileStream.Read(headerBuffer, 0, 4);
                        itemCount = BitConverter.ToInt32(headerBuffer, 0);

                        // A length mismatch only sets the manager's FileCorrupt flag, and loading
                        // still goes on. For an itemCount of 3, the expected length is 3 * 16 + 4
                        // = 52 bytes.
                        FileCorruptionCheck(domain, filePath, itemCount, fileLength);
                        InitialiseMasterDictionary(itemCount);
                                
                        // This is the offset of the first record's size field: 4 header bytes plus
                        // the 8-byte id give 12. It grows by 16 per record, which matches the base
                        // reader's currentPos + 8.
                        int currentPos = 12;

                        _logger.Debug("File Item Count {0} for Domain Migration: {1}", itemCount, domain);
                                
                        var buffer = new byte[4096];
                        Int32 nread = 0;
                        while ((nread = fileStream.Read(buffer, 0, 4096)) > 0)
                        {
                            Int32 pos = 0;                                

                            // Only whole 16-byte records in the block are parsed. Since 4096 is a
                            // multiple of 16, a full block holds exactly 256 records.
                            while(nread - pos >= 16)
                            {
                                var id = BitConverter.ToInt64(buffer, pos);
                                pos += 8;
                                var size = BitConverter.ToInt64(buffer, pos);
                                pos +=8;
                                // An exception from Add, such as one for a repeated id, is logged
                                // and the record is skipped, so the first entry stays. currentPos
                                // still advances, which keeps the offsets of later records
                                // correct.
                                try
                                {
                                    _masterDictionaryManager.Add(id, size, currentPos);
                                }
                                catch
                                {
                                    _logger.Warn("Duplicate Key found for Migration Item: {0} for Domain Migration: {1}", id, domain);
                                }
                                currentPos += 16;
                            }
                        }

                        var timeMs = stopwatch.ElapsedMilliseconds;
                        stopwatch.Stop();
                                
                        _logger.Debug("Loaded {0} File Items in {1}ms from {2} for Domain Migration: {3}", _masterDictionaryManager.Count(), timeMs, filePath, domain);

                    }
                    else
                    {
                        _logger.Debug("File Exists but Empty at {0} for Domain Migration: {1}", filePath, domain);
                        InitialiseMasterDictionary();
                    }
                }
            }
            
            _logger.Debug("Built Dictionary for Domain Migration: {1}", filePath, domain);
        }
    }
}
