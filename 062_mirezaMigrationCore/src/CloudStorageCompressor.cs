/*
 * Gzip-compresses content bound for cloud storage into a temp-file-backed stream when
 * configuration asks for it, and decompresses it on the way back. When compressing, the caller's
 * stream is consumed and disposed, the reference metadata is flagged as compressed, and the result
 * carries the compressed stream rewound to its start together with its hash.
 */
using mireza.Common;
using mireza.Migration.Core.Storage;
using NLog;

namespace mireza.Migration.Core;

using System;
using System.IO;
using System.IO.Compression;

public class CloudStorageCompressor : ICloudStorageCompressor
{
    private readonly Configuration _configuration;
    private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageCompressor));

    public CloudStorageCompressor(Configuration configuration)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        _configuration = configuration;
    }

    public CloudStorageContent CompressContentIfRequired(CloudStorageContentReference reference, Stream content)
    {
        ThrowIf.Argument.IsNull(reference, nameof(reference));
        ThrowIf.Argument.IsNull(content, nameof(content));

        // With compression off, the original stream is returned as is and is not disposed.
        var result = new CloudStorageContent { ContentAsStream = content };
        if (_configuration.CloudStorageCompressItems)
        {
            ResettableCryptoStream compressedStream = null;
            try
            {
                compressedStream = new ResettableCryptoStream(GetDiskCachePath(), FileHashType.TempJSon,
                    FileHashUtils.GetImportType(_configuration), BackingFileOperation.Create);
                // leaveOpen is true so disposing the GZip stream flushes its trailer without
                // closing compressedStream, which the caller reads next.
                using (var destination = new GZipStream(compressedStream, CompressionLevel.Optimal, true))
                {
                    content.CopyTo(destination);
                }

                reference.MetaData[CloudStorageMetadataKeys.CompressedContent] = true.ToString();
                result.IsCompressed = true;
                result.ContentAsStream = compressedStream;
                result.Hash = compressedStream.GetDestinationHash();
                result.ContentAsStream.Seek(0, SeekOrigin.Begin);
            }
            catch (Exception ex)
            {
                // On failure the temp stream is disposed and the error rethrown; the input is
                // disposed either way.
                _logger.Error(ex.Message);
                compressedStream?.Dispose();
                throw;
            }
            finally
            {
                content.Dispose();
            }
        }

        return result;
    }

    public void DecompressContent(string objectName, Stream content, Stream destinationStream)
    {
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
        ThrowIf.Argument.IsNull(content, nameof(content));
        ThrowIf.Argument.IsNull(destinationStream, nameof(destinationStream));

        // Rewinds so decompression starts at the first byte; content is always disposed, and
        // destinationStream too when decompression fails.
        content.Seek(0, SeekOrigin.Begin);
        try
        {
            using (var stream = new GZipStream(content, CompressionMode.Decompress, true))
            {
                stream.CopyTo(destinationStream);
            }
        }
        catch(Exception ex)
        {
            _logger.Error(ex.Message);
            destinationStream?.Dispose();
            throw;
        }
        finally
        {
            content.Dispose();
        }
    }
    
    private string GetDiskCachePath()
    {
        // Appending a new GUID to the temp folder path gives each compression its own backing
        // file.
        return _configuration.StorageContext.GetTempFolder(_configuration.ApplicationName) + Guid.NewGuid();
    }
}
