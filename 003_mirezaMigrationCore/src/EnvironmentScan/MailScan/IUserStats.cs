/*
 * Per-user scan statistics. Errors are kept in a ConcurrentBag, so several threads can add to it
 * at once.
 */
using System;
using System.Collections.Concurrent;

namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
    public interface IUserStats
    {
        Guid ItemKey { get; }
        string User { get; }
        ConcurrentBag<string> Errors { get; }
    }
}
