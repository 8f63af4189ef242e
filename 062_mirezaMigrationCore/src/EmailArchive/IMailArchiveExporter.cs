/*
 * Declares the two entry points for exporting a mail archive into a named folder: one takes a file
 * path and the other an already open stream.
 */
using System.IO;

namespace mireza.Migration.Core.EmailArchive
{
	public interface IMailArchiveExporter
	{
		void ProcessFile(string filePath, string folderName, bool hasCachedLabels = false, bool isChat = false);

		void ProcessStream(Stream stream, string filePath, string folderName,
			bool hasCachedLabels = false, bool isChat = false);
	}
}
