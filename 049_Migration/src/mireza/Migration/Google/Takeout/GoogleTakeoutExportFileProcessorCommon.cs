/*
 * Downloads Takeout export files from a cloud storage bucket and re-encrypts extracted content
 * into temporary files through ResettableCryptoStream. Each method returns a
 * TakeoutEncryptedExportFile that carries a fresh AES key, IV and random value alongside the
 * stream. That stored material is what lets OpenCryptoStreamThatDeletesOnDispose reopen the same
 * backing file later. DownloadTakeoutExportFile writes into a stream created with MD5 and SHA-512
 * hash types, then compares the stream's source hash with the manifest hash and throws
 * GoogleExporterException on a mismatch. The extraction methods copy a local file or a zip entry
 * into a new encrypted temp file and rewind the stream before returning it.
 */
using mireza.Common;
using mireza.Migration.Core;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.IO;
using System.Security.Cryptography;

namespace mireza.Migration.Google.Takeout
{

    /// <summary>
    /// Processes common functions for downloading and extracting export files.
    /// </summary>
    /// <seealso cref="IGoogleTakeoutExportFileProcessorCommon" />
    public class GoogleTakeoutExportFileProcessorCommon : IGoogleTakeoutExportFileProcessorCommon
    {
        /// <summary>
        /// Supplies the export bucket name, plus the storage context and application name used to
        /// create temp files. It is protected so derived classes can read it.
        /// </summary>
        protected readonly Configuration _configuration;
        protected readonly UserConfiguration _userConfiguration;
        private readonly IGoogleStorageService _googleStorageService;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleTakeoutExportFileProcessorCommon"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="userConfiguration">The user configuration.</param>
        /// <param name="storageService">The storage service.</param>
        public GoogleTakeoutExportFileProcessorCommon(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IGoogleStorageService storageService)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration)); ;
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration)); ;
            ThrowIf.Argument.IsNull(storageService, nameof(storageService)); ;
            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _googleStorageService = storageService;
        }

        /// <summary>
        /// One static logger named after the class is shared by every instance.
        /// </summary>
        private static readonly Logger _logger =
            LogManager.GetLogger(nameof(GoogleTakeoutExportFileProcessorCommon));

        /// <summary>
        /// Downloads the encrypted Takeout export file.
        /// </summary>
        /// <param name="bucketItem">Bucket Item.</param>
        /// <returns>Encrypted file.</returns>
        public TakeoutEncryptedExportFile DownloadTakeoutExportFile(
            GoogleTakeoutUserBucketFilesManifestItem bucketItem,
            bool disposeStreamOnDownloadCompletion = false)
        {
            ThrowIf.Argument.IsNull(bucketItem, nameof(bucketItem));

            // The write stream and its backing file at bucketItem.LocalFileName exist before any
            // byte is downloaded. The key, IV and random value are already recorded on the
            // returned object.
            TakeoutEncryptedExportFile encryptedBlob =
                OpenTakeoutCryptoStreamForWrite(bucketItem);

            try
            {
                // The download writes through the encrypting stream, so the local file never holds
                // plaintext. The hash is checked only after the whole download, because it covers
                // every byte written.
                _googleStorageService.DownloadFileAndLogProgress(
                   _configuration.GoogleCloudStorageBucketNameExport,
                   bucketItem.FileName,
                   encryptedBlob.Stream);
                // Throws GoogleExporterException on a mismatch. The finally block still runs, so a
                // requested dispose happens either way.
                ValidateFileHash(bucketItem, encryptedBlob);
            }
            finally
            {
                // options dispose
                if (disposeStreamOnDownloadCompletion)
                {
                    // After disposing, Stream is set to null, so the caller receives only the path
                    // and key material. To read the file, the caller must pass the object to
                    // OpenCryptoStreamThatDeletesOnDispose.
                    encryptedBlob.Stream.Dispose();
                    encryptedBlob.Stream = null;
                }
            }

            return encryptedBlob;
        }

        /// <summary>
        /// Opens the cryptographic stream that deletes backing file on dispose.
        /// </summary>
        /// <param name="encryptedExportFile">The encrypted export file.</param>
        /// <returns></returns>
        public TakeoutEncryptedExportFile OpenCryptoStreamThatDeletesOnDispose(
            TakeoutEncryptedExportFile encryptedExportFile)
        {
            ThrowIf.Argument.IsNull(encryptedExportFile, nameof(encryptedExportFile));
            // Fails early with FileNotFoundException, before any AES object or stream is built for
            // a missing file.
            if (!SafeFileUtils.Exists(encryptedExportFile.BackingFilePath))
            {
                throw new FileNotFoundException(
                    "Backing file not found" + encryptedExportFile.BackingFilePath);
            }

            // Rebuilds AES from the stored key and IV. These must be the same bytes used when the
            // file was written, or the data read back will not match what was written.
            var aes = ResettableCryptoStream.GetAes(
                encryptedExportFile.StoreKeyBytes,
                encryptedExportFile.StoreIVBytes);

            // Passes the same StoreRandomValue as at write time. DeleteBackingFileOnDispose ties
            // the downloaded file's lifetime to this new stream, unlike the NoDelete stream that
            // wrote it.
            encryptedExportFile.Stream = new ResettableCryptoStream(
                encryptedExportFile.BackingFilePath,
                aes,
                encryptedExportFile.StoreRandomValue,
                BackingFileOperation.DeleteBackingFileOnDispose);

            // Rewinds so the caller reads from the first byte.
            encryptedExportFile.Stream.Seek(0, SeekOrigin.Begin);

            return encryptedExportFile;
        }

        /// <summary>
        /// Opens the encrypted temporary file stream.
        /// </summary>
        /// <param name="bucketItem">The bucket item.</param>
        /// <returns></returns>
        private TakeoutEncryptedExportFile OpenTakeoutCryptoStreamForWrite(
            GoogleTakeoutUserBucketFilesManifestItem bucketItem)
        {
            _logger.Trace(
                "Generating temp file: {0} exist at {1}",
                bucketItem.FileName,
                bucketItem.LocalFileName);

            // Each download gets its own new AES key and IV. Nothing is shared between files.
            AesManaged aes = ResettableCryptoStream.GetAes();
            // Kept on the returned object as StoreRandomValue so a reopened stream can be given
            // the same value.
            int random = SafeRandom.Next(0, 4096);
            // NoDelete keeps the downloaded file on disk when this stream is disposed.
            // DownloadTakeoutExportFile depends on that when disposeStreamOnDownloadCompletion is
            // true, so the file can be reopened later.
            var encryptedBlob = new TakeoutEncryptedExportFile
            {
                BackingFilePath = bucketItem.LocalFileName,
                StoreKeyBytes = aes.Key,
                StoreIVBytes = aes.IV,
                StoreRandomValue = random,
                Stream = new ResettableCryptoStream(
                    bucketItem.LocalFileName,
                    aes,
                    random,
                    FileHashType.Md5,
                    FileHashType.Sha512,
                    BackingFileOperation.NoDelete),
                Name = bucketItem.LocalFileName
            };

            // Presizing happens only when the manifest gives a size and the stream supports it.
            // For example, a Size of 1048576 sets the length to 1048576 before the download
            // starts. Otherwise the file grows as data arrives.
            if (bucketItem.Size.HasValue
                && encryptedBlob.Stream.CanSeek
                && encryptedBlob.Stream.CanWrite)
            {
                encryptedBlob.Stream.SetLength(bucketItem.Size.Value);
            }

            return encryptedBlob;
        }

        /// <summary>
        /// Gets the encrypted extracted file stream.
        /// </summary>
        /// <param name="localFilename">The local filename.</param>
        /// <returns></returns>
        public TakeoutEncryptedExportFile GetEncryptedExtractedFileStream(string
            localFilename)
        {
            ThrowIf.Argument.IsNull(localFilename, nameof(localFilename));

            TakeoutEncryptedExportFile encryptedBlob = null;
            try
            {
                // FileMode.Open throws FileNotFoundException for a missing file. That type derives
                // from IOException, so the catch below wraps it too.
                using (FileStream entryStream = File.Open(
                    localFilename,
                    FileMode.Open))
                {
                    // The encrypted copy goes to a fresh temp file, not next to the source.
                    string tempBackingFile = _configuration.StorageContext.GetTempFileName(
                        _configuration.ApplicationName);
                    AesManaged aes = ResettableCryptoStream.GetAes();
                    int random = SafeRandom.Next(0, 4096);
                    encryptedBlob = new TakeoutEncryptedExportFile
                    {
                        Name = localFilename,
                        BackingFilePath = tempBackingFile,
                        StoreKeyBytes = aes.Key,
                        StoreIVBytes = aes.IV,
                        StoreRandomValue = random,
                        Stream = new ResettableCryptoStream(
                            tempBackingFile,
                            aes,
                            random,
                            BackingFileOperation.DeleteBackingFileOnDispose)
                    };

                    _logger.Debug(
                        "Encrypting Extracted File {0} to {1}",
                        localFilename,
                        tempBackingFile);

                    // Plaintext from the source file is encrypted as it is copied into the temp
                    // backing file.
                    entryStream.CopyTo(encryptedBlob.Stream);

                    // Reset is called while the source handle is still open, before the plaintext
                    // file is removed.
                    encryptedBlob.Stream.Reset();
                }

                // The plaintext file is removed only after a complete copy. This runs outside the
                // using block, so the file handle is already closed.
                SafeFileUtils.RemoveFileSafe(localFilename);
            }
            catch (IOException ioexp)
            {
                // Disposes a partly written stream, which was created with
                // DeleteBackingFileOnDispose. The null-conditionals cover a failure in File.Open,
                // when no object exists yet.
                encryptedBlob?.Stream?.Dispose();
                // Any IO failure reaches callers as GoogleExporterException, with the original
                // exception kept as the inner exception.
                throw new GoogleExporterException(
                    "GetEncryptedExtractedFileStream: Unable to extract file. " +
                    "Check client disk space availability and file permissions.",
                    ioexp);
            }

            return encryptedBlob;
        }

        /// <summary>
        /// Gets the encrypted extracted zip stream.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="entry">The entry.</param>
        /// <returns></returns>
        public TakeoutEncryptedExportFile GetEncryptedExtractedZipStream(
            ZipFile zipFile,
            ZipEntry entry,
            BackingFileOperation backingFileOperation)
        {
            ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));
            ThrowIf.Argument.IsNull(entry, nameof(entry));
            TakeoutEncryptedExportFile encryptedBlob = null;

            // The using block closes the zip entry's input stream once the copy ends. The
            // encrypted temp stream stays open for the caller.
            using (Stream entryStream = zipFile.GetInputStream(entry))
            {
                string tempBackingFile = _configuration.StorageContext.GetTempFileName(
                        _configuration.ApplicationName);
                AesManaged aes = ResettableCryptoStream.GetAes();
                int random = SafeRandom.Next(0, 4096);
                // Unlike GetEncryptedExtractedFileStream, the caller chooses backingFileOperation,
                // so the temp file may or may not outlive the stream's dispose. Name is the entry
                // name, not the temp path.
                encryptedBlob = new TakeoutEncryptedExportFile
                {
                    Name = entry.Name,
                    BackingFilePath = tempBackingFile,
                    StoreKeyBytes = aes.Key,
                    StoreIVBytes = aes.IV,
                    StoreRandomValue = random,
                    Stream = new ResettableCryptoStream(
                        tempBackingFile,
                        aes,
                        random,
                        backingFileOperation)
                };

                _logger.Debug(
                    "Encrypting Extracted Zip Item {0} to {1}",
                    entry.Name,
                    tempBackingFile);

                // The data is decompressed by the zip input stream and encrypted by the temp file
                // stream. The stream is then rewound for the caller.
                entryStream.CopyTo(encryptedBlob.Stream);
                encryptedBlob.Stream.Seek(0, SeekOrigin.Begin);
            }

            return encryptedBlob;
        }

        /// <summary>
        /// Validates the file hash.
        /// </summary>
        /// <param name="bucketItem">The bucket item.</param>
        /// <param name="encryptedExportFile">The encrypted export file.</param>
        private void ValidateFileHash(
            GoogleTakeoutUserBucketFilesManifestItem bucketItem,
            TakeoutEncryptedExportFile encryptedExportFile)
        {
            // A manifest item without a hash skips validation entirely, and the download is
            // accepted as is.
            if (string.IsNullOrEmpty(bucketItem.ContentHash))
            {
                _logger.Trace(
                    "Missing Hash: BucketFile:{0} Hash:{1}",
                    bucketItem.FileName,
                    bucketItem.ContentHash);
                // do nothing if hash is not present
                return;
            }

            _logger.Trace(
                "Begin Hash Validation: BucketFile:{0} Hash:{1}",
                bucketItem.FileName,
                bucketItem.ContentHash);

            // The hash is taken from the stream that received the download, not by rereading the
            // file.
            string sourceHash = encryptedExportFile.Stream.GetSourceHash();

            // An empty computed hash fails validation. The comparison ignores case, so "AB12" and
            // "ab12" count as a match.
            if (string.IsNullOrEmpty(bucketItem.ContentHash)
               || string.IsNullOrEmpty(sourceHash)
               || !bucketItem.ContentHash.Equals(
                   sourceHash,
                   StringComparison.OrdinalIgnoreCase))
            {
                // The message names the file and both hashes, so a mismatch can be diagnosed from
                // the log alone.
                ReportHashFail(
                    "Hash Validation Failed! " +
                    bucketItem.FileName +
                    ": bucket hash: " +
                    bucketItem.ContentHash +
                    ": download hash: " +
                    sourceHash +
                    ". Restart client to retry download");
            }
        }

        /// <summary>
        /// Reports the hash fail.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="GoogleExporterException">Always thrown with the given message.</exception>
        private void ReportHashFail(string message)
        {
            // The message is logged before the throw, so it is recorded even if a caller swallows
            // the exception.
            _logger.Error(message);
            throw new GoogleExporterException(message);
        }
    }
}
