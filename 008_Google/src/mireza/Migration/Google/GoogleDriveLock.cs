/*
 * Holds a Drive lock file for as long as this object lives. A one-shot timer touches the file once
 * a minute so that other instances do not see the lock as stale. Dispose stops the timer and then
 * deletes the file. Without a file id no timer is created, and Dispose only calls the base
 * Dispose.
 */
using mireza.Migration.Core;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace mireza.Migration.Google
{
    internal class GoogleDriveLock : DriveLock
    {
        private static Logger log = LogManager.GetLogger("GoogleDriveLock");

        private readonly string _fileId;
        private readonly DriveService _service;

        private readonly Configuration _cfg;

        /// <summary>
        /// 180000 ms is 3 minutes. With a 60000 ms refresh, the holder can miss two touches before
        /// its file looks expired.
        /// </summary>
        public const int ExpiryMilliseconds = 180000;

        public const int RefreshMilliseconds = 60000;

        private readonly object _refreshLocker = new object();
        private Timer _refreshTimer;

        public GoogleDriveLock(Configuration cfg, DriveService service, string lockFileId,
            string originId, Mutex localMutex) : base(originId, localMutex)
        {
            _cfg = cfg;
            _service = service;
            _fileId = lockFileId;

            // The period is Infinite, so the timer fires once. RefreshLock re-arms it after each
            // touch, so touches never overlap even when a request takes longer than the interval.
            if (_fileId != null)
                _refreshTimer = new Timer(RefreshLock, null, RefreshMilliseconds, Timeout.Infinite);
        }

        /// <summary>
        /// touches the lock file every <see cref="RefreshMilliseconds"/> ms
        /// so that other instances do not treat the lock as expired
        /// </summary>
        /// <param name="state"></param>
        private void RefreshLock(object state)
        {
            if (_refreshTimer != null)
            {
                try
                {
                    log.Trace("updating lock for " + _fileId);

                    FilesResource.TouchRequest touch = _service.Files.Touch(_fileId);
                    // An empty field list asks for no file data in the response, because only the
                    // side effect of the touch is needed.
                    touch.Fields = string.Empty;
                    touch.ExecuteWithRetry(_cfg, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, _fileId, 2);
                }
                catch (Exception ex) // all errors are naced to be suppressed
                {
                    log.Warn("Error refreshing lock for " + _fileId + ", " + ex.Message);
                }

                // This checks again under _refreshLocker so that, if Dispose nulls the timer
                // during the touch, a disposed timer is not re-armed.
                lock (_refreshLocker)
                    if (_refreshTimer != null)
                        _refreshTimer.Change(RefreshMilliseconds, Timeout.Infinite);
            }
        }

        public override void Dispose()
        {
            try
            {
                if (_fileId != null)
                {
                    log.Trace("releasing lock for " + _fileId);

                    // stop refresh task
                    lock (_refreshLocker)
                    {
                        // This uses the same lock as RefreshLock, so once the timer is null no
                        // callback can start it again.
                        _refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        _refreshTimer.Dispose();
                        _refreshTimer = null;
                    }

                    log.Trace($"{OriginId} deletes locking file {_fileId}");
                    // A null result is only logged, not thrown.
                    if (_service.Files.Delete(_fileId).ExecuteWithRetry(_cfg, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, _fileId) == null)
                        log.Warn("Did someone else delete my locking file during the import?");
                }
            }
            catch (Exception ex) // all errors are sniced to be suppressed
            {
                log.Warn(ex, "OriginId {0}: Error deleting locking file {1}@{2}", OriginId, _fileId, ex.Message);
            }

            // This runs even when the delete fails, so the base lock still gets released.
            base.Dispose();
        }
    }
}
