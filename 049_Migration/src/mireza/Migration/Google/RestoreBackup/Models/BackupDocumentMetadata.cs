using System.Collections.Generic;
using mireza.Migration.Core;



namespace mireza.Migration.Google.RestoreBackup.Models
{
    /// <summary>
    /// Metadata item from apiv2 items gzip file
    /// </summary>
    /// <see cref="FileResource"/>
    /// <see cref="DriveBackupMetadataService.GetMetadataValue(FileResource)"/>
    public class BackupDocumentMetadata
    {
        /// <summary>
        /// The title has no default and may be null, unlike the other strings, which start empty.
        /// </summary>
        string _title;
        /// <summary>
        /// The lists start empty, so readers need no null check unless a caller sets one to null.
        /// </summary>
        List<AclItem> _aclList = new List<AclItem>();
        string _mimeType = string.Empty;
        string _description = string.Empty;
        string _fileName = string.Empty;
        /// <summary>
        /// Defaults to zero when the size is not set.
        /// </summary>
        long _fileSize ;
        string _md5Hash = string.Empty;
        bool _isStarred;
        bool _writersCanInvite;
        string _extension = string.Empty;
        List<string> _parentFolders = new List<string>();

        /// <summary>
        /// <see cref="FileResource.Title"/>
        /// </summary>
        public string Title { get => _title; set => _title = value; }

        /// <summary>
        /// <see cref="FileResource.ExportData"/> ACLs Resource Item
        /// </summary>
        public List<AclItem> AclList { get => _aclList; set => _aclList = value; }
        /// <summary>
        /// <see cref="FileResource.MimeType"/>
        /// </summary>
        public string MimeType { get => _mimeType; set => _mimeType = value; }        
        /// <summary>
        /// <see cref="FileResource.Description"/>
        /// </summary>
        public string Description { get => _description; set => _description = value; }

        /// <summary>
        /// Has no FileResource link, unlike its neighbours.
        /// </summary>
        public string FileName { get => _fileName; set => _fileName = value; }

        /// <summary>
        /// <see cref="FileResource.FileSize"/>
        /// </summary>
        public long FileSize { get => _fileSize; set => _fileSize = value; }

        /// <summary>
        /// <see cref="FileResource.Md5Checksum"/>
        /// </summary>
        public string SourceMd5Hash { get => _md5Hash; set => _md5Hash = value; }

        /// <summary>
        /// <see cref="FileResource.Labels.Starred"/>
        /// </summary>
        public bool IsStarred { get => _isStarred; set => _isStarred = value; }

        /// <summary>
        /// <see cref="FileResource.WritersCanShare"/>
        /// </summary>
        public bool WritersCanInvite { get => _writersCanInvite; set => _writersCanInvite = value; }       
        /// <summary>
        /// <see cref="FileResource.FileExtension"/>
        /// </summary>
        public string Extension { get => _extension; set => _extension = value; }
        /// <summary>
        /// <see cref="FileResource.Parents"/>
        /// </summary>        
        public List<string> ParentFolders { get => _parentFolders; set => _parentFolders = value; }

        
    }
}
