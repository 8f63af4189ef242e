/*
 * Carries the outcome of a chunked upload to Dropbox: the document's identity, where it came from,
 * its title, size and access list, together with the Dropbox SDK argument needed to finish the
 * upload session and a retry counter. It is a plain mutable holder with no checks, so a new
 * instance has null strings and list, a null finish argument, and zero size and retry count until
 * a caller sets them.
 */
using mireza.Migration.Core;
using Dropbox.Api.Files;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Represents the information to return once the chunk upload is completed.
    /// </summary>
    public class ChunkUploadResult
    {
        private string _documentId;
        private string _originalUriLocation;
        private string _originalLocation;
        private string _title;
        private long _fileSize;
        private List<AclItem> _acls;
        /// <summary>
        /// Holds the Dropbox SDK argument used to close the upload session, so a later step can
        /// commit the uploaded chunks without redoing the upload.
        /// </summary>
        private UploadSessionFinishArg _uploadSessionFinishArg;
        /// <summary>
        /// Starts at 0 and changes only when a caller sets it; nothing here bounds it.
        /// </summary>
        private int _retryAttempt;

        public ChunkUploadResult()
        { }

        public string DocumentId
        {
            get { return _documentId; }
            set { _documentId = value; }
        }
        public string OriginalUriLocation
        {
            get { return _originalUriLocation; }
            set { _originalUriLocation = value; }
        }
        public string OriginalLocation
        {
            get { return _originalLocation; }
            set { _originalLocation = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }
        public List<AclItem> Acls
        {
            get { return _acls; }
            set { _acls = value; }
        }
        public UploadSessionFinishArg UploadSessionFinishArg
        {
            get { return _uploadSessionFinishArg; }
            set { _uploadSessionFinishArg = value; }
        }
        public int RetryAttempt
        {
            get { return _retryAttempt; }
            set { _retryAttempt = value; }
        }
    }
}
