using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using NLog;

using PoweredBy.MigrationStats.Processor.Interfaces;

using mireza.Migration.Core;


namespace PoweredBy.MigrationStats.Processor
{
    /// <summary>
    /// Writes new items and changed sizes to the history file and keeps the master dictionary in
    /// step with it.
    /// </summary>
    public class MigratedItemFileWriter : IMigratedItemFileWriter
    {
        private static readonly Logger _logger = LogManager.GetLogger("MigratedItemFileWriter");

        private readonly IMasterDictionaryManager _masterDictionaryManager;

        public MigratedItemFileWriter(IMasterDictionaryManager masterDictionaryManager)
        {
            if (masterDictionaryManager == null)
            {
                throw new ArgumentNullException("masterDictionaryManager");
            }

            _masterDictionaryManager = masterDictionaryManager;
        }

        /// <summary>
        /// Seems we have to remove any 0's that might have been added previosuly
        /// by our edit system - Unwind
        /// Only needs to be done if the file was corrupted.
        /// Modulus with remainder to determine how many. Just remove them.
        /// </summary>
        private void FixCorruptMasterFile(string filePath)
        {
            if (_masterDictionaryManager.FileCorrupt)
            {
                var fileInfo = new FileInfo(filePath);

                if (fileInfo != null)
                {
                    // Bytes beyond whole 16-byte records after the header; for example a 57-byte
                    // file gives (57-4)%16 = 5, trimmed to 52.
                    long mod = (fileInfo.Length - 4) % 16;

                    if (mod != 0)
                    {                        
                        using (var fileStream = fileInfo.Open(FileMode.Open))
                        {
                            fileStream.SetLength(Math.Max(0, fileInfo.Length - mod));
                        }
                    }

                    // Cleared even when no trim was needed, so the check runs at most once per
                    // corrupt load.
                    _masterDictionaryManager.FileCorrupt = false;
                }
            }
        }

        private void SetItemCountInFile(FileStream fileStream, int totalItemCount, string domain)
        {
            _logger.Debug("Writing Total Item Count {0} for Domain Migration: {1}", totalItemCount, domain);

            fileStream.Seek(0, SeekOrigin.Begin);
            // Only the first 4 bytes are overwritten; the stream is left positioned just after the
            // header.
            fileStream.Write(BitConverter.GetBytes(totalItemCount), 0, 4);
            fileStream.Flush();
        }

        private int ProcessNewEntries(BinaryWriter binaryWriter, Dictionary<long, PersistentHistoryItem> newDic, string domain)
        {
            int totalNewCount = 0;

            try
            {
                if (newDic.Any())
                {
                    _logger.Debug("Writing {0} New Entries for Domain Migration: {1}", newDic.Count(), domain);

                    long newNextPos = 0;
                    // Appends after the last full record; relies on any corrupt tail having been
                    // trimmed first so records stay 16-byte aligned.
                    binaryWriter.BaseStream.Seek(binaryWriter.BaseStream.Length, SeekOrigin.Begin);
                    // Position of the first new size field: end of file plus the 8-byte id.
                    newNextPos = binaryWriter.BaseStream.Length + 8; // miss the key                

                    foreach (var kv in newDic)
                    {
                        binaryWriter.Write(kv.Key);
                        binaryWriter.Write(kv.Value.Size);

                        //This can happen if the proc hasn't saved off its file and the web has writted
                        try
                        {
                            // Only unique ids are counted and added; a duplicate's record is cut
                            // from the file again.
                            _masterDictionaryManager.Add(kv.Key, kv.Value.Size, newNextPos);
                            totalNewCount++;
                        }
                        catch
                        {
                            _logger.Warn("Duplicate Key found for Migration Item: {0} for Domain Migration: {1}", kv.Key, domain);
                            binaryWriter.Flush();
                            binaryWriter.BaseStream.SetLength(newNextPos - 8);
                            binaryWriter.BaseStream.Seek(newNextPos - 8, SeekOrigin.Begin);
                            continue;
                        }

                        // Advances for every record kept, so offsets match the file layout.
                        newNextPos += 16;

                        // Fires after every 400 records kept.
                        if (totalNewCount % 400 == 0)
                        {
                            binaryWriter.Flush();
                        }
                    }

                    binaryWriter.Flush();
                }
            }
            catch
            {
                _logger.Error("Failure writing Master Dictionary to File for Domain Migration: {0}", domain);
            }

            return totalNewCount;
        }

        private void ProcessSizeUpdates(FileStream fileStream, Dictionary<long, MigratedItemInfo> updates, string domain)
        {
            // Skipped for a new or header-only file, since no size field can exist there yet.
            if (fileStream.Length > 4)
            {
                _logger.Debug("Updating {0} Entries for Domain Migration: {1}", updates.Count, domain);

                fileStream.Seek(0, SeekOrigin.Begin);

                //make sure we are writing in sequential ascending order
                foreach (var update in updates.OrderBy(x => x.Value.SizePosition))
                {
                    fileStream.Seek(update.Value.SizePosition, SeekOrigin.Begin);
                    fileStream.Write(BitConverter.GetBytes(update.Value.Size), 0, 8);

                    _masterDictionaryManager.UpdateSize(update.Key, update.Value.Size);
                }

                fileStream.Flush();
            }
        }

        public void UpdateMasterDictionary(string filePath, string domain, Dictionary<long, PersistentHistoryItem> newDic, Dictionary<long, MigratedItemInfo> updates)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath");
            }

            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("domain");
            }

            if (newDic == null)
            {
                throw new ArgumentNullException("newDic");
            }

            if (updates == null)
            {
                throw new ArgumentNullException("updates");
            }
            var existingItems = _masterDictionaryManager.Count();
            //this needs to be calculated before we write it to disk and write it will depend on the state of the file if it was corrupt or not.
            //on first install with no file we could start at -4 and write 16 off then everything will be off by 4.  
            //For this reason we will check if there is an existing file and calculate the other side - corrupt or not we can always update the count and append the file with the correct position
            //this approach assumes that we always catchup the web.  Should be a good assumption.
            //fileStream.Length is the same as binaryWriter.BaseStream.Length
            int newItemCount =  existingItems + newDic.Count;

            // Must run before opening for writing, so appended records land on a 16-byte boundary
            // after the header.
            FixCorruptMasterFile(filePath);

            // OpenOrCreate: on first run the file is created and the header write below makes it 4
            // bytes before anything is appended.
            using (var fileStream = File.Open(filePath, FileMode.OpenOrCreate))
            {
                using (var binaryWriter = new BinaryWriter(fileStream))
                {
                    // The count is written first so the header exists before updates check the
                    // length and new entries are appended.
                    SetItemCountInFile(fileStream, newItemCount, domain);
                    ProcessSizeUpdates(fileStream, updates, domain);
                    var totalNewCount = ProcessNewEntries(binaryWriter, newDic, domain);
                    // Rewritten with the number actually added, dropping duplicates and anything
                    // lost to a write failure.
                    SetItemCountInFile(fileStream, existingItems + totalNewCount, domain);
                }
            }
        }
    }
}
