using NLog;
using System.Collections.Concurrent;
using System.Net.Sockets;
using mireza.Common;

namespace mireza.Migration.Core.Utils
{
    /// <summary>
    /// centralized handling for known retry cases
    /// </summary>
    public static class RetryErrorsHelper
    {
    }
}
