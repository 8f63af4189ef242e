/*
 * Appends migrated item records to a domain's binary file and mirrors them in the master
 * dictionary. The file starts with a 4-byte item count, then 16-byte records made of an 8-byte key
 * and an 8-byte size; the dictionary stores the offset of each size field. UpdateMasterDictionary
 * first trims a partial tail record if the manager was flagged corrupt. It then writes the
 * expected total count, applies size updates, appends the new records and rewrites the count with
 * how many of them actually entered the index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mireza.Migration.Core;
using NLog;
using PoweredBy.MigrationStats.Interfaces;
using PoweredBy.Common.Constants;

namespace PoweredBy.MigrationStats
{
    public partial class MigratedItemFileWriter : IMigratedItemFileWriter
    {
        private readonly IMasterDictionaryManager _masterDictionaryManager;

        private static readonly NLog.Logger _logger = LogManager.GetLogger(Logging.Logger.MethodWriter.ToString());

        public MigratedItemFileWriter(IMasterDictionaryManager masterDictionaryManager)
        {
            if (masterDictionaryManager == null)
            {
                throw new ArgumentNullException(nameof(masterDictionaryManager));
            }

            _masterDictionaryManager = masterDictionaryManager;
        }

        public void UpdateMasterDictionary(string filePath, string domain, Dictionary<long, PersistentHistoryItem> newDic, Dictionary<long, MigratedItemInfo> updates)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException(nameof(filePath));
            }

            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException(nameof(domain));
            }

            if (newDic == null)
            {
                throw new ArgumentNullException(nameof(newDic));
            }

            if (updates == null)
            {
                throw new ArgumentNullException(nameof(updates));
            }

            // Read before any new keys are added, so it serves as the baseline for both count
            // writes.
            var dicCount = _masterDictionaryManager.Count();
            var totalCount = dicCount + newDic.Count;

            CheckAndFixCorruptFile(filePath);
            // OpenOrCreate keeps existing content, so the header and records are rewritten in
            // place.
            using (var file = File.Open(filePath, FileMode.OpenOrCreate))
            {
                BinaryWriter fileWriter = new BinaryWriter(file);

                try
                {
                    // Update the count first, seek to position 0
                    UpdateItemCount(file, totalCount, domain);

                    // Update the size
                    UpdateExistingItemSizes(file, updates, domain);

                    // Add new items
                    // Must update the item count, in case a failure, we don't want a corrupted file that is unreadable.
                    var newItemCount = AddItemsToDictionary(fileWriter, newDic, domain);
                    // Rewrites the header with the real number of records, which is lower than
                    // totalCount when keys were rejected or appending stopped early.
                    UpdateItemCount(file, dicCount + newItemCount, domain);
                }
                finally
                {
                    // Disposing the BinaryWriter also closes the underlying FileStream before the
                    // using block disposes it.
                    fileWriter.Dispose();
                }
            }
        }

        private void CheckAndFixCorruptFile(string filePath)
        {
            if (_masterDictionaryManager.FileCorrupt)
            {
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo != null)
                {
                    var fileLength = fileInfo.Length;
                    // Removes the 4-byte header and measures how far the tail overruns a whole
                    // 16-byte record: a 45-byte file gives (45-4)%16 = 9, so it is cut to 36.
                    var remainder = (fileLength - 4) % 16;

                    if (remainder != 0)
                    {
                        using (var file = fileInfo.Open(FileMode.Open))
                        {
                            file.SetLength(Math.Max(0, fileLength - remainder));
                        }
                    }
                    // The flag is cleared even when no trimming was needed.
                    _masterDictionaryManager.FileCorrupt = false;
                }
            }
        }

        private void UpdateItemCount(FileStream file, int totalCount, string domain)
        {
            _logger.Debug("Updating item count to {totalCount} for domain {domain}", totalCount, domain);

            // The stream is left just after the header, so callers that append must seek to the
            // end again, as AddItemsToDictionary does.
            file.Seek(0, SeekOrigin.Begin);
            // BitConverter produces the int in machine byte order, exactly 4 bytes.
            file.Write(BitConverter.GetBytes(totalCount), 0, 4);
            file.Flush();
        }

        /// <summary>
        /// Returns how many items entered the index; a record whose key the index rejects is cut
        /// from the file again. Any write error stops the loop and keeps the count reached so
        /// far.
        /// </summary>
        private int AddItemsToDictionary(BinaryWriter fileWriter, Dictionary<long, PersistentHistoryItem> newDic, string domain)
        {
            var count = 0;
            try
            {
                if (newDic.Any())
                {
                    _logger.Debug("Writing {newCount} new items to dictionary for domain {domain}", newDic.Count, domain);
                    // Seeks to the end so records are appended, whatever position the earlier
                    // header and size writes left.
                    fileWriter.BaseStream.Seek(fileWriter.BaseStream.Length, SeekOrigin.Begin);

                    // Offset of the size field of the first new record: in a 36-byte file the key
                    // goes at 36 and the size at 44.
                    var position = fileWriter.BaseStream.Length + 8;

                    foreach (var item in newDic)
                    {
                        fileWriter.Write(item.Key);
                        fileWriter.Write(item.Value.Size);
                        
                        try
                        {
                            // If Add throws, for example on a duplicate key, control goes to the
                            // rollback below and the record is not counted.
                            _masterDictionaryManager.Add(item.Key, item.Value.Size, position);
                            count++;
                        }
                        catch
                        {
                            _logger.Warn("Will ignore update, unable to add {id} to the masters for {domain}", item.Key, domain);
                            fileWriter.Flush();
                            // position - 8 is where this record's key began, so the 16 bytes just
                            // written are cut and the next record reuses that spot; position is
                            // not advanced.
                            fileWriter.BaseStream.SetLength(position - 8);
                            fileWriter.BaseStream.Seek(position - 8, SeekOrigin.Begin);
                            continue;
                        }

                        // Advances only after a successful add, keeping position on the size field
                        // of the next record to be written.
                        position += 16;

                        // Flush file buffer periodically
                        if (count % 400 == 0)
                        {
                            // Runs after every 400th accepted record, since count is at least 1
                            // here.
                            fileWriter.Flush();
                        }
                    }

                    fileWriter.Flush();
                }
            }
            catch
            {
                // The error is logged and swallowed, so the caller still rewrites the header with
                // the records counted so far.
                _logger.Error("Error adding new item to domain dictionary for domain {domain}", domain);
            }

            return count;
        }
    }
}
