/*
 * Defines the read-side contract for a Dropbox account: it exposes a team member's id and profile,
 * lists team members and shared folders, scans folders, fetches metadata and returns content
 * streams. Folder walking goes through caller-supplied item and folder callbacks, together with a
 * depth counter.
 */
using System.Collections.Generic;
using System.Threading;

using mireza.Migration.Core;
using mireza.Migration.Dropbox.EnvironmentScan;
using mireza.Migration.Dropbox.Models.V2;

namespace mireza.Migration.Dropbox.Interfaces
{
    public interface IDropboxServiceReader
    {
        string UserTeamMemberId { get; }

        DropboxUserProfile.Profile UserTeamMemberProfile { get; }

        /// <summary>
        /// Reads the range between from and to, and takes a temporary file path; retryCount is zero
        /// when callers omit it.
        /// </summary>
        System.IO.Stream GetDropboxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);

        void SetUp(string email);
        List<DropboxSharedListFolder.SharedEntry> GetFoldersUserCanAccess();
        List<DropboxTeamMember.Member> GetTeamList();
        List<DropboxUserProfile> GetTeamMemberInfo(string email);
        DropboxEnvironmentScanResults EnvironmentScan(string folderPath, string cursor = null);
        /// <summary>
        /// Same scan as the overload above, but with a cancellation token; cursor stays null when
        /// omitted.
        /// </summary>
        DropboxEnvironmentScanResults EnvironmentScan(string folderPath, CancellationToken cancellationToken, string cursor = null);
        /// <summary>
        /// The callback types belong to DropboxUserExporter; testConnection defaults to false.
        /// </summary>
        List<DropboxListFolder.ListFolderEntry> GetUsersFoldersFiles(string parentFolderName, DropboxUserExporter.ProcessDropboxItemDelegate processItem, DropboxUserExporter.ProcessDropboxFolderDelegate processFolder, string folderPath, bool hasAlternateRoot, int folderDepth, bool testConnection = false);
        void UpdateFolderPath(DropboxListFolder.ListFolderEntry entry, string folderId, int folderDepth);
        DropboxListFolder.ListFolderEntry GetMetadata(string path, bool getSharedFolderMembers = true, bool getSharedFileMembers = true);
        DropboxFolderMetadata GetFolderMetadata(string sharedFolderId);
    }
}
