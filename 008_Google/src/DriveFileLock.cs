/*
 * Holds a lock represented by a Drive file. While the lock is held, a one-shot timer touches the
 * file about once a minute to keep it current. Disposal stops the timer, deletes the file and then
 * runs the base disposal. With a null file name there is no timer and no deletion, only the base
 * behaviour.
 */
using mireza.Migration.Core;
using mireza.Migration.Google;
using Google.Apis.Drive.v2;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

internal sealed class DriveFileLock : DriveLock
{
    private static Logger log = LogManager.GetLogger("google.GDLock");

    private readonly string fileName;

    private readonly DriveService gdrive;

    private readonly object timerLock = new object();

    private readonly Configuration _configuration;

    private Timer timer;

    public DriveFileLock(Configuration configuration, DriveService driveService, string fileName, string originId, Mutex mutex) : base(originId, mutex)
    {
        _configuration = configuration;
        this.gdrive = driveService;
        this.fileName = fileName;

        if (this.fileName != null)
        {
            // Due after 60000 ms with period -1, so the timer fires once; touch re-arms it after
            // each successful touch.
            timer = new Timer(new TimerCallback(touch), null, 60000, -1);
        }
    }

    private void touch(Object state)
    {
        if (timer != null)
        {
            try
            {
                log.Trace("touch " + this.fileName);
                var touch = gdrive.Files.Touch(fileName);
                touch.Fields = string.Empty;
                // A 404 yields null instead of an exception, with a retry limit of 2.
                touch.ExecuteWithRetry(_configuration, new System.Collections.Generic.List<HttpStatusCode>() { HttpStatusCode.NotFound }, ReturnBehaviour.Null, fileName, maxRetries: 2);

                // Re-arming under timerLock and re-checking timer keeps a touch that runs during
                // Dispose from restarting the disposed timer.
                lock (timerLock)
                {
                    if (timer != null)
                        timer.Change(60000, -1);
                }
            }
            catch (Exception ex)
            {
                // Here the timer is not re-armed, so a failed touch ends further touching.
                log.Warn("Error requesting touch on file: " + fileName + " - " + ex.Message);
            }
        }
    }

    public override void Dispose()
    {
        try
        {
            if (this.fileName != null)
            {
                log.Trace("lock dispose begin " + this.fileName);
                lock (timerLock)
                {
                    timer.Change(-1, -1);
                    timer.Dispose();
                    // Clearing the field makes any later callback skip its work.
                    timer = null;
                }
                log.Trace("lock deleting " + this.OriginId + " at " + this.fileName);
                var result = gdrive.Files.Delete(this.fileName).ExecuteWithRetry(_configuration, new System.Collections.Generic.List<HttpStatusCode>() { HttpStatusCode.NotFound }, ReturnBehaviour.Null, fileName);

                // Null means Drive answered 404 for the delete, so the file was not found.
                if (result == null)
                {
                    log.Warn("existing lock had to be abandoned");
                }
            }
        }
        catch (Exception ex)
        {
            log.Warn(ex, "Error while deleting lock file: {0} :: {1} - {2}", OriginId, this.fileName, ex.Message);
        }
        // Runs even when the deletion threw, so base disposal always happens.
        base.Dispose();
    }
}
