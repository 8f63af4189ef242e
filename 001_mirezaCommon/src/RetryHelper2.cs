/*
 * Paces polling in 100 ms ticks: with a 250 ms timeout the third call returns true; -1 never
 * expires.
 */
using System.Threading;

internal sealed class RetryHelper2
{
    public RetryHelper2()
    {
    }
    public static bool WaitTick(int millisecondTimeout, ref int counter)
    {
        Thread.CurrentThread.Join(100);
        if (millisecondTimeout != -1)
        {
            counter += 100;
            return counter >= millisecondTimeout;
        }
        else
        {
            return false;
        }
    }
}
