using NLog;
using System.Collections.Concurrent;
using System.Net.Sockets;
using mireza.Common;
using mireza.Migration.Core.DataQualityGmailPrefilter;
using mireza.Migration.Core.Exchange.Utils;

namespace mireza.Migration.Core.Utils
{
    /// <summary>
    /// centralized handling for known retry cases
    /// </summary>
    public static class RetryErrorsHelper
    {
    }
}
