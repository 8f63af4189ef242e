using mireza.Migration.Core;
using Google.Apis.Drive.v2;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace mireza.Migration.Google
{
    /// <summary>
    /// The platform lock of GoogleDriveLockManager: holds one Drive lock file while a document is
    /// imported, touches it every GoogleDriveLock.RefreshMilliseconds so other instances do not
    /// treat it as stale, and deletes it on Dispose. A null file id gives a lock that only releases
    /// the local mutex.
    /// </summary>
    internal sealed class DriveGlobalLock : GlobalLock
    {
        private static readonly Logger Log = LogManager.GetLogger("DriveGlobalLock");

        private readonly Configuration _configuration;
        private readonly DriveService _service;
        private readonly string _fileId;
        private readonly object _refreshLocker = new object();
        private Timer _refreshTimer;

        public DriveGlobalLock(Configuration configuration, DriveService service, string lockFileId, string originId, Mutex mutex)
            : base(originId, mutex)
        {
            _configuration = configuration;
            _service = service;
            _fileId = lockFileId;

            if (_fileId != null && _service != null)
            {
                _refreshTimer = new Timer(RefreshLock, null, GoogleDriveLock.RefreshMilliseconds, Timeout.Infinite);
            }
        }

        private void RefreshLock(object state)
        {
            try
            {
                var touch = _service.Files.Touch(_fileId);
                touch.Fields = string.Empty;
                // A lock file deleted by someone else (404) ends the refreshing quietly.
                touch.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, _fileId, 2);
            }
            catch (Exception ex)
            {
                Log.Warn("Error refreshing lock for " + _fileId + ", " + ex.Message);
            }

            lock (_refreshLocker)
            {
                _refreshTimer?.Change(GoogleDriveLock.RefreshMilliseconds, Timeout.Infinite);
            }
        }

        public override void Dispose()
        {
            try
            {
                if (_fileId != null && _service != null)
                {
                    lock (_refreshLocker)
                    {
                        _refreshTimer?.Dispose();
                        _refreshTimer = null;
                    }

                    Log.Trace($"{OriginId} deletes locking file {_fileId}");
                    if (_service.Files.Delete(_fileId).ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, _fileId) == null)
                    {
                        Log.Warn("Lock file {0} was already gone", _fileId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "OriginId {0}: Error deleting locking file {1}", OriginId, _fileId);
            }

            base.Dispose();
        }
    }
}
