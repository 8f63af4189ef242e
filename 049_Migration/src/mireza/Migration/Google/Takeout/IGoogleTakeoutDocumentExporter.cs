/*
 * Exports Takeout documents and folders into a top-level folder, reading each document from either
 * a zip entry or a bucket manifest item and returning a success flag per item. The exporter is
 * disposable, so callers should dispose it when finished.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using ICSharpCode.SharpZipLib.Zip;

namespace mireza.Migration.Google.Takeout
{
  public interface IGoogleTakeoutDocumentExporter : IDisposable
  {
    bool ProcessDocument(IUserStatistics statistics, string id, ZipFile zipFile, ZipEntry entry, InternalDocument topLevelFolder);

    bool ProcessDocument(IUserStatistics statistics, string id, GoogleTakeoutUserBucketFilesManifestItem item, InternalDocument topLevelFolder);

    /// <summary>
    /// Processes many directories at once and returns a string-to-string map, taking earlier
    /// results in previouslyProcessedFolderIds along with the zip timestamp.
    /// </summary>
    Dictionary<string, string> ProcessFolders(
      IUserStatistics statistics,
      IEnumerable<string> directories,
      IImportMonitor importMonitor,
      DateTime zipDateTime,
      InternalDocument topLevelFolder,
      Dictionary<string, string> previouslyProcessedFolderIds);

    bool ProcessFolder(
      IUserStatistics statistics,
      string id,
      string directoryName,
      string parents,
      string thisHash,
      DateTime creationTimeUtc,
      DateTime lastWriteTime,
      bool forceRemigration,
      InternalDocument topLevelFolder);
  }
}
