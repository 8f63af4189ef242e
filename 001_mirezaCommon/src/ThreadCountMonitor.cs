/*
 * Counts active workers with atomic increments and decrements. Wait polls every 100 ms until the
 * count drops below a limit, and WaitForCompletion waits for it to fall below one.
 */
namespace mireza.Common
{
	using System;
	using System.Threading;

	public class ThreadCountMonitor
	{
		private volatile int threadCount;

		public int Count { get { return threadCount; } }
		public int Increment() => Interlocked.Increment(ref threadCount);
		public int Decrement() => Interlocked.Decrement(ref threadCount);

		public void Wait(int maxThreadCount)
		{
			if (maxThreadCount < 1)
				throw new ArgumentOutOfRangeException("maxThreadCount", "maxThreadCount must be greater than zero");

			while (threadCount >= maxThreadCount)
				Thread.CurrentThread.Join(100);
		}

		public void WaitForCompletion() => Wait(1);
	}
}
