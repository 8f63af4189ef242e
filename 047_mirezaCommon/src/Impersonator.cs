/*
 * Runs a delegate under another account's credentials by passing them to SimpleImpersonation with
 * an interactive logon. The generic overload also returns the delegate's result.
 */
using System;

using SimpleImpersonation;

namespace mireza.Common
{
   public static class Impersonator
   {

      public static void RunAsUser(
          string userName,
          string password,
          Action action)
      {

         try
         {
            var userCreds = new UserCredentials(userName, password);
            // Both overloads fix the logon type to Interactive, and callers cannot choose another.
            var logType = LogonType.Interactive;
            Impersonation.RunAsUser(userCreds, logType, action);

         }
         catch
         {
            // A bare throw passes logon or delegate failures on unchanged, with their original
            // stack trace.
            throw;
         }
      }


      public static T RunAsUser<T>(
           string userName,
           string password,
           Func<T> function)
      {
         try
         {
            var userCreds = new UserCredentials(userName, password);
            var logType = LogonType.Interactive;
            var result = Impersonation.RunAsUser(
                userCreds,
                logType,
                function);

            return result;

         }
         catch
         {
            throw;
         }
      }
   }
}
