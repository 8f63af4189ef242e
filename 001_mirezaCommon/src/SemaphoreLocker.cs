/*
 * Runs a delegate under a named system semaphore so that at most maxCount holders, across
 * processes, run it at once. Guarding is skipped, and the delegate runs directly, when eval is
 * null or returns false, or when maxCount is -1. The static constructor builds one shared security
 * descriptor that is used each time the semaphore is created. Process polls for a slot and throws
 * TimeoutException if none is taken.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using NLog;

namespace mireza.Common
{
	public class SemaphoreLocker
	{
		private static readonly Logger Logger;

		private static SemaphoreSecurity SemaphoreSecurity;

		static SemaphoreLocker()
		{
			Logger = LogManager.GetLogger("SemaphoreLocker");
			// The World SID with FullControl lets any account open the same named semaphore.
			SemaphoreAccessRule semaphoreAccessRule = new SemaphoreAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), SemaphoreRights.FullControl, AccessControlType.Allow);
			SemaphoreSecurity = new SemaphoreSecurity();
			SemaphoreSecurity.AddAccessRule(semaphoreAccessRule);
		}

		public SemaphoreLocker()
		{
		}

		/// <summary>
		/// Wraps the action in a Func&lt;int&gt; so both overloads share one locking path; the
		/// returned 0 is discarded.
		/// </summary>
		public static void LockAndExecute(Action action, Func<bool> eval, int maxCount, string name, string traceUser = "", int waitTime = -1)
		{
			Func<int> func = () => {
				action();
				return 0;
			};
			SemaphoreLocker.LockAndExecute<int>(func, eval, maxCount, name, traceUser, waitTime);
		}

		public static T LockAndExecute<T>(Func<T> func, Func<bool> eval, int maxCount, string name, string traceUser = "", int waitTime = -1)
		{
			if (func == null)
			{
				throw new ArgumentNullException("func");
			}
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (eval == null || maxCount == -1 || !eval())
			{
				return func();
			}
			bool createdNew;
			// Initial and maximum count are both maxCount; if the named semaphore already exists,
			// its current count is kept.
			using (Semaphore semaphore = new Semaphore(maxCount, maxCount, name, out createdNew, SemaphoreLocker.SemaphoreSecurity))
			{
				SemaphoreLocker.Process(name, traceUser, waitTime, semaphore);
				try
				{
					return func();
				}
				finally
				{
					// Releasing in finally returns the slot even when func throws; it is not
					// reached if Process throws.
					semaphore.Release();
				}
			}
		}

		private static void Process(string name, string traceUser, int waitTime, Semaphore semaphore)
		{
			if (!string.IsNullOrEmpty(traceUser))
			{
				SemaphoreLocker.Logger.Trace(string.Concat("[", traceUser, "] Waiting on Semaphore: ", name));
			}
			int counter = 0;
			bool acquired;
			// Polls with a zero timeout, stopping once a slot is taken or GetNextCounterValue
			// returns true.
			while (!(acquired = semaphore.WaitOne(0, false)) && !MathUtilities.GetNextCounterValue(waitTime, ref counter))
			{
			}
			if (!acquired)
			{
				throw new TimeoutException(string.Concat("Timed out waiting on Semaphore: ", name));
			}
			if (!string.IsNullOrEmpty(traceUser))
			{
				SemaphoreLocker.Logger.Trace(string.Concat("[", traceUser, "] Semaphore proceeded: ", name));
			}
		}
	}
}
