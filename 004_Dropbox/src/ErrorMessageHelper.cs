/*
 * Translates failure results from Dropbox.Api batch uploads, batch folder creation and member
 * removal into message strings. The two Get methods return the url argument unchanged when the
 * entry is not a failure or matches none of the checked cases. Otherwise they return string-table
 * text chosen by the nested failure kind. LogRemoveMemberFailure writes a debug log line instead
 * of returning anything. Each method checks cases as an if/else chain, so only the first matching
 * kind is used.
 */
using mireza.Migration.Core;
using mireza.Migration.Dropbox.Models.V2;

internal sealed class ErrorMessageHelper
{
    private static readonly NLog.Logger Log = NLog.LogManager.GetLogger(StringTable.Get(-1059226203));//private
    /// <summary>
    /// The url argument is the fallback result. For example, a successful entry, or a failure kind
    /// not listed below, returns url exactly as it was passed in.
    /// </summary>
    public static string GetUploadSessionErrorMessage(Dropbox.Api.Files.UploadSessionFinishBatchResultEntry entry, string url)
    {
        if (entry.IsFailure)
        {
            var failure = entry.AsFailure.Value;
            if (failure.IsLookupFailed)
            {
                var lookupfailure = failure.AsLookupFailed.Value;
                if (lookupfailure.IsClosed)
                {
                    url = StringTable.Get(-1059226183);
                }
                else if (lookupfailure.IsIncorrectOffset)
                {
                    url = StringTable.Get(-1059226231);
                }
                else if (lookupfailure.IsNotClosed)
                {
                    url = StringTable.Get(-1059226528);
                }
                else if (lookupfailure.IsNotFound)
                {
                    url = StringTable.Get(-1059226511);
                }
                else if (lookupfailure.IsOther)
                {
                    url = StringTable.Get(-1059226559);
                }
                else if (lookupfailure.IsTooLarge)
                {
                    url = StringTable.Get(-1059226547);
                }
            }
            else if (failure.IsOther)
            {
                // Shares its table entry with the path-level IsOther case further down, so both
                // report the same text.
                url = StringTable.Get(-1059226149);
            }
            else if (failure.IsPath)
            {
                var pathfailure = failure.AsPath.Value;
                if (pathfailure.IsConflict)
                {
                    url = StringTable.Get(-1059226586);
                }
                else if (pathfailure.IsDisallowedName)
                {
                    url = StringTable.Get(-1059226624);
                }
                else if (pathfailure.IsInsufficientSpace)
                {
                    url = StringTable.Get(-1059226598);
                }
                else if (pathfailure.IsMalformedPath)
                {
                    url = StringTable.Get(-1059226381);
                }
                else if (pathfailure.IsNoWritePermission)
                {
                    url = StringTable.Get(-1059226428);
                }
                else if (pathfailure.IsOther)
                {
                    url = StringTable.Get(-1059226149);
                }
                else if (pathfailure.IsTeamFolder)
                {
                    url = StringTable.Get(-1059226462);
                }
            }
            else if (failure.IsPropertiesError)
            {
                var propertiesfailure = failure.AsPropertiesError.Value;
                if (propertiesfailure.IsDoesNotFitTemplate)
                {
                    url = StringTable.Get(-1059226441);
                }
                else if (propertiesfailure.IsPath)
                {
                    // This is the only branch whose text comes from the error value's ToString
                    // rather than the string table.
                    url = propertiesfailure.AsPath.Value.ToString();
                }
                else if (propertiesfailure.IsPropertyFieldTooLarge)
                {
                    url = StringTable.Get(-1059226477);
                }
                else if (propertiesfailure.IsUnsupportedFolder)
                {
                    url = StringTable.Get(-1059225742);
                }
            }
            else if (failure.IsTooManySharedFolderTargets)
            {
                url = StringTable.Get(-1059225781);
            }
        }

        return url;
    }

    /// <summary>
    /// Follows the same fallback rule as the upload method. The no-write-permission and team-folder
    /// cases use different table entries than the upload path, while disallowed name, insufficient
    /// space and malformed path reuse the same ones.
    /// </summary>
    public static string GetCreateFolderErrorMessage(Dropbox.Api.Files.CreateFolderBatchResultEntry entry, string url)
    {
        if (entry.IsFailure)
        {
            var failure = entry.AsFailure.Value;
            if (failure.IsPath)
            {
                if (failure.AsPath.Value.IsDisallowedName)
                {
                    url = StringTable.Get(-1059226624);
                }
                else if (failure.AsPath.Value.IsInsufficientSpace)
                {
                    url = StringTable.Get(-1059226598);
                }
                else if (failure.AsPath.Value.IsMalformedPath)
                {
                    url = StringTable.Get(-1059226381);
                }
                else if (failure.AsPath.Value.IsNoWritePermission)
                {
                    url = StringTable.Get(-1059225812);
                }
                else if (failure.AsPath.Value.IsOther)
                {
                    url = StringTable.Get(-1059226149);
                }
                else if (failure.AsPath.Value.IsTeamFolder)
                {
                    url = StringTable.Get(-1059225847);
                }
            }
            else if (failure.IsOther)
            {
                // Reuses the entry that the upload method returns for a lookup failure of kind
                // IsOther.
                url = StringTable.Get(-1059226559);
            }
        }

        return url;
    }
    /// <summary>
    /// Does nothing unless the job status is failed. The url local is used as a prefix in every log
    /// message below.
    /// </summary>
    public static void LogRemoveMemberFailure(Dropbox.Api.Sharing.RemoveMemberJobStatus entry)
    {
        if (entry.IsFailed)
        {
            var url = StringTable.Get(-1059225825);

            var failure = entry.AsFailed.Value;
            if (failure.IsAccessError)
            {
                // Access and member errors pass their nested error value into a format string. The
                // simpler kinds just append fixed text to the prefix.
                Log.Debug(string.Format(StringTable.Get(-1059225658), url, failure.AsAccessError.Value));
            }
            else if (failure.IsFolderOwner)
            {
                Log.Debug(url + StringTable.Get(-1059225645));
            }
            else if (failure.IsGroupAccess)
            {
                Log.Debug(url + StringTable.Get(-1059225690));
            }
            else if (failure.IsMemberError)
            {
                Log.Debug(string.Format(StringTable.Get(-1059225658), url, failure.AsMemberError.Value));
            }
            else if (failure.IsNoPermission)
            {
                Log.Debug(url + StringTable.Get(-1059225675));
            }
            else if (failure.IsOther)
            {
                Log.Debug(url + StringTable.Get(-1059226559));
            }
            else if (failure.IsTeamFolder)
            {
                Log.Debug(url + StringTable.Get(-1059225847));
            }
            else if (failure.IsTooManyFiles)
            {
                Log.Debug(url + StringTable.Get(-1059225719));
            }
            else
            {
                // Catches any failure kind not checked above, using the same entry as the generic
                // "other" cases of the upload method.
                Log.Debug(url + StringTable.Get(-1059226149));
            }
        }
    }
}
