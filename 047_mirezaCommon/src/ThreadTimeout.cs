/*
 * Waits in 100 ms steps and reports when the accumulated time reaches the timeout; a timeout of -1
 * never expires.
 */
using System.Threading;

internal sealed class ThreadTimeout
{
    public ThreadTimeout()
    {
    }

    public static bool WaitStep(int timeout, ref int elapsed)
    {
        Thread.CurrentThread.Join(100);
        if (timeout == -1)
            return false;

        elapsed += 100;
        return elapsed >= timeout;
    }
}
