/*
 * Exposes a static ThrowTestException method with an empty body, so a call returns at once.
 */
using System.Data.SQLite;
using System.Management;

namespace mireza.Common
{
    public static class DebugException
    {
        public static void ThrowTestException()
        {
        }
    }
}
