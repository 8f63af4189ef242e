using System.IO;
using mireza.Migration.Core.Storage;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Compresses content before it goes to cloud storage and restores it on the way back.
    /// </summary>
    public interface ICloudStorageCompressor
    {
        CloudStorageContent CompressContentIfRequired(CloudStorageContentReference reference, Stream content);

        void DecompressContent(string objectName, Stream content, Stream destinationStream);
    }
}
