/*
 * Carries content for cloud storage with its hash and compression flag; disposing closes the
 * stream only when it is compressed, leaving an uncompressed stream to its owner.
 */
using System;
using System.IO;

namespace mireza.Migration.Core;

public class CloudStorageContent : IDisposable
{
    public bool IsCompressed { get; set; }
    public Stream ContentAsStream { get; set; }
    public string Hash { get; set; }

    public void Dispose()
    {
        if (IsCompressed && ContentAsStream != null)
        {
            ContentAsStream.Dispose();
        }
    }
}
