using System.Collections.Generic;

namespace mireza.Migration.Google.RestoreBackup.Models
{    
    /// <summary>
    /// Wrapper for a paged backup-item reply; Result may be null when StatusCode is not a success.
    /// </summary>
    public class BackupItemsResponse<T> where T : class
    {
        int _statusCode;
        string _message;
        BackupItemsResults<T> _result;

        /// <summary>
        /// 200, 401, 404, 500
        /// </summary>
        public int StatusCode { get => _statusCode; set => _statusCode = value; }
        /// <summary>
        /// Returned as result message. OK - in case of success
        /// </summary>
        public string Message { get => _message; set => _message = value; }
        /// <summary>
        /// Return result data
        /// </summary>
        public BackupItemsResults<T> Result { get => _result; set => _result = value; }
    }

    /// <summary>
    /// One page of items; further pages exist only while NextPageToken is not empty.
    /// </summary>
    public class BackupItemsResults<T> where T : class
    {
        IList<T> _items;
        string _nextPageToken;

        /// <summary>
        /// <see cref="BackupDocumentItem"/> to be further processed
        /// </summary>
        public IList<T> Items { get => _items; set => _items = value; }
        /// <summary>
        /// Last offset to be retrieved in the next single request page. Use it later to call the next request in case of nextPageToken is not empty.
        /// </summary>
        public string NextPageToken { get => _nextPageToken; set => _nextPageToken = value; }
    }
}
