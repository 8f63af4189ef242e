/*
 * Holds a user's key, name and errors, in a ConcurrentBag so threads can add errors safely.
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
