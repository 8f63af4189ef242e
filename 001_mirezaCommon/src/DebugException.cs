#if DEBUG
using System.Diagnostics;
#endif
using System.Threading;

namespace mireza.Common
{
    public class DebugException
    {
        public static void ThrowTestException()
        {
#if DEBUG
            while (!Debugger.IsAttached)
            {
                Thread.Sleep(700);
            }
            Debugger.Break();
#endif
        }
    }
}
