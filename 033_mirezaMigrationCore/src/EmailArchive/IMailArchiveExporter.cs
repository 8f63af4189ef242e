/*
 * Contract for disposable exporters that process a mail archive, given as a file path or an open
 * stream, under a folder name.
 */
using System;
using System.IO;

namespace mireza.Migration.Core.EmailArchive
{
  public interface IMailArchiveExporter : IDisposable
  {
    void ProcessFile(string filePath, string folderName, bool hasCachedLabels = false, bool isChat = false);

    void ProcessStream(Stream stream, string filePath, string folderName, bool hasCachedLabels = false, bool isChat = false);
  }
}
