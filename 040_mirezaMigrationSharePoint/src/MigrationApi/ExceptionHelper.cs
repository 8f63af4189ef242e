/*
 * Logs a failure with the caller's name, adds extra details when the failure is an Azure Storage
 * exception, and then rethrows. Callers never get control back normally; they see the innermost
 * exception of the chain.
 */
using System;
using System.Linq;
using mireza.Common.Utils;
using mireza.Grpc.Common.Utils;
using mireza.Migration.Core;
using Microsoft.Azure.Storage;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public static class ExceptionHelper
    {
        private static readonly Logger Log = LogManager.GetLogger(Constants.ApplicationInsightLogName.LoggingHttpMiddleware);

        public static void LogThrowException(Exception exception, string method)
        {
            Log.Error(exception, $"{method}\nException message: {exception.Message}");

            if (exception is StorageException storageException)
            {
                Log.Error("STORAGE EXCEPTION", storageException.RequestInformation?.ErrorCode);
                // Joins each additional detail as "key:value" plus a newline, so {A:1, B:2}
                // becomes "A:1\nB:2\n"; any missing link in the null-conditional chain leaves it
                // null.
                var detailsInformation = storageException.RequestInformation?.ExtendedErrorInformation?.AdditionalDetails?.Aggregate(string.Empty,
                    (current, keyValue) => current + keyValue.Key + ":" + keyValue.Value + "\n");
                Log.Error("STORAGE EXCEPTION DETAILS", detailsInformation);
            }

            throw exception.GetBaseException();
        }
    }
}
