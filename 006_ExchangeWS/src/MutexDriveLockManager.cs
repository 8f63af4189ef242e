using mireza.Migration.Core;

internal sealed class MutexDriveLockManager : DriveLockManager
{
	/// <summary>
	/// The logger
	/// </summary>
	private static NLog.Logger _logger = NLog.LogManager.GetLogger("mireza.Migration.ExchangeWS.ExchangeOneDriveUtils()");

	/// <summary>
	/// lock implementation
	/// </summary>
	/// <param name="idoc">Id document</param>
	/// <param name="name">The name</param>
	/// <param name="ownerUploadPath">The owner upload path</param>
	/// <param name="mutex">multithreading locking</param>
	/// <param name="dtStartProcessingUtc">Start time</param>
	/// <returns>DriveLock</returns>
	public override DriveLock GetPlatformLock(InternalDocument idoc, string name, string ownerUploadPath, System.Threading.Mutex mutex, System.DateTime dtStartProcessingUtc, bool forceDistributedLock)
	{
		// The returned handle wraps the caller's mutex and upload path; the document, name and
		// start time are not used.
		return new DriveLockHandle(null, ownerUploadPath, mutex);
	}
}
