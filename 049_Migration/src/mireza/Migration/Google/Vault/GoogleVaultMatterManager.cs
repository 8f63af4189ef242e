/*
 * Creates a Vault matter with one export for a migration user, saves it as a record, and removes
 * earlier matters for that user. CreateMatter checks its arguments and then creates the matter,
 * starts the export, stores the export id on the query and saves the record. If any step fails
 * after the matter exists, the matter is closed and deleted and the error is thrown again. Cleanup
 * reads matter records from two stores, closes and deletes each matter through the Vault service,
 * and removes a record only when the service confirms the deletion with a closed state.
 */
using mireza.Common;
using mireza.Migration.Core;
using Google.Apis.Vault.v1.Data;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.Vault
{
    public class GoogleVaultMatterManager : IGoogleVaultMatterManager
    {
        private readonly Core.Configuration _appConfiguration;
        /// <summary>
        /// Key for all record lookups and deletions, and owner of each saved InternalMatter.
        /// </summary>
        private readonly string _destUserId;
        /// <summary>
        /// Used only in log and error messages.
        /// </summary>
        private readonly string _sourceUserEmail;
        private readonly IGoogleVaultService _googleVaultService;
        private readonly IGoogleVaultDbAccess _googleVaultDbAccess;

        private static readonly Logger Log = LogManager.GetLogger("VaultManager");

        public GoogleVaultMatterManager(
            Core.Configuration configuration,
            string importUserId,
            string exportUserEmail,
            IGoogleVaultService vaultService,
            IGoogleVaultDbAccess dbAccess)
        {
            // Identifiers must be non-empty and dependencies non-null, so the methods below never
            // check them again.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(importUserId, nameof(importUserId));
            ThrowIf.Argument.IsEmpty(exportUserEmail, nameof(exportUserEmail));
            ThrowIf.Argument.IsNull(vaultService, nameof(vaultService));
            ThrowIf.Argument.IsNull(dbAccess, nameof(dbAccess));

            _appConfiguration = configuration;
            _destUserId = importUserId;
            _sourceUserEmail = exportUserEmail;
            _googleVaultService = vaultService;
            _googleVaultDbAccess = dbAccess;
        }

        public void DeleteExistingMattersAndExportsForUser()
        {
            // First pass: records from GetMatters, removed with DeleteMatter.
            DeleteMatters(
                   (x) => _googleVaultDbAccess.GetMatters(x),
                   (y, z) => _googleVaultDbAccess.DeleteMatter(y, z),
                   "Deleted: {0}."
                   );
            // Second pass: local records. It runs even if the first pass failed, because
            // DeleteMatters catches its own errors.
            DeleteMatters(
                   (x) => _googleVaultDbAccess.GetMattersInLocalDb(x),
                   (y, z) => _googleVaultDbAccess.DeleteMatterInLocalDb(y, z),
                   "Local Deleted: {0}."
                   );
        }

        /// <summary>
        /// Creates the matter.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="corpus">The corpus.</param>
        public InternalMatter CreateMatter(
            string identifier,
            string corpus,
            string searchTerm,
            VaultExportSearchQuery exportQuery,
            VaultMigrationType migrationType
            )
        {
            ThrowIf.Argument.IsEmpty(identifier, nameof(identifier));
            ThrowIf.Argument.IsEmpty(corpus, nameof(corpus));
            ThrowIf.Argument.IsNull(exportQuery, nameof(exportQuery));
            return CreateMigrationMatterAndExport(identifier, corpus, searchTerm, exportQuery, migrationType);
        }

        //Deletes Matters either in Google DB or from local DB
        private void DeleteMatters(Func<string, IEnumerable<InternalMatter>> getMatters, Action<string, string> deleteMatter, string message)
        {
            // Errors are logged as warnings and not thrown, so one failing matter stops the rest
            // of this pass without stopping the caller.
            try
            {
                // The record list is built in full before any deletion starts.
                var matters = getMatters(_destUserId).ToList();
                Log.Trace("Found {0} Matters to delete for User: {1}, Purpose:  {2}", matters.Count, _destUserId, message);

                foreach (var matter in matters)
                {
                    //Make sure they are closed.
                    Matter matterDetails = DeleteMatter(matter.MatterId);
                    // A record is removed only when the Vault deletion returned a matter whose
                    // state equals the closed state, so a matter that could not be closed keeps
                    // its record.
                    if (matterDetails != null && matterDetails.State == Resources.MatterCloseState)
                    {
                        Log.Trace($"Deleting matter: {matterDetails.Name}");
                        deleteMatter(matter.Id, _destUserId);
                        Log.Trace($"Matter: {matterDetails.Name} deleted.");
                    }

                }

            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error in Removing pre existing Matters. UserDetails: {0}", _sourceUserEmail);
            }
        }

        private InternalMatter CreateMigrationMatterAndExport(
            string identifier,
            string corpus,
            string searchTerm,
            VaultExportSearchQuery exportSearchQuery,
            VaultMigrationType migrationQueryType
            )
        {
            Matter matter = null;
            InternalMatter currentMatter = null;            
            try
            {
                // The whole export query is sent as JSON text along with the identifier when the
                // matter is created.
                var serializedQuery = JsonConvert.SerializeObject(exportSearchQuery);
                //Add to Matter
                matter = _googleVaultService.CreateMatter(identifier, serializedQuery);

                // If the service returns no matter, nothing is exported or saved and the method
                // returns null.
                if (matter != null)
                {
                    string exportId = null;
                    try
                    {
                        Log.Trace("Export Request created", exportSearchQuery);
                        exportId = _googleVaultService.CreateExport(matter.MatterId, exportSearchQuery);
                    }
                    catch (Exception ex)
                    {
                        var msg = "Searching and adding the User Log failed for: " + matter.MatterId;
                        Log.Error(ex, msg);
                        // When the exception has an empty message, the original exception is
                        // thrown again unchanged.
                        if (!string.IsNullOrEmpty(ex.Message))
                        {
                            // The checks run in order, so a message containing both
                            // "internalError" and "error\":" gets the retry text. If neither
                            // matches, the generic text naming the matter id is used.
                            if (ex.Message.Contains("internalError"))
                            {
                                msg = $"For {_sourceUserEmail}, there may be an Internal Error at the Google end and you can try again later.";
                            }
                            else if (ex.Message.Contains("error\":"))
                            {
                                msg = $"For {_sourceUserEmail}, Please contact your Google Vault Administrator to Grant Required Permissions to User for Searching Data in Vault.";
                            }
                            // This exception is also caught by the outer handler, which deletes
                            // the new matter before throwing it on.
                            throw new GoogleVaultExportException(msg);
                        }
                        throw;
                    }

                    // An export call that returns null or an empty id counts as a failure, even
                    // though it did not throw.
                    if (!string.IsNullOrEmpty(exportId))
                    {
                        // The caller's query object is changed here and becomes the single entry
                        // in the saved record's Exports.
                        exportSearchQuery.Id = exportId;
                    }
                    else
                    {
                        throw new GoogleExporterException($"Could not Export data into Matter: {matter.MatterId}");
                    }

                    //GMail: Save Matter to Database   
                    currentMatter = new InternalMatter(_appConfiguration, _destUserId)
                    {
                        Id = StringUtil.SHA1(identifier),                        
                        MatterId = matter.MatterId,
                        Name = matter.Name,
                        Description = matter.Description,
                        DateCreated = exportSearchQuery.DateCreated,
                        Exports = new List<VaultExportSearchQuery>() { exportSearchQuery }
                    };

                    // The record Id is the SHA1 of identifier, so the same identifier always gives
                    // the same Id, while MatterId comes from Vault. A failure while saving also
                    // goes to the cleanup below.
                    _googleVaultDbAccess.SaveMatter(currentMatter);
                    
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in Deleting Matter UserDetails: {0}", _sourceUserEmail);
                // Cleanup runs only if a matter was created. A failure here is only logged, and
                // the original exception is always thrown again afterwards.
                if (matter != null)
                {
                    //Delete Matter only so that a new one is used everytime
                    try
                    {
                        DeleteMatter(matter.MatterId);
                    }
                    catch (Exception errorInDeletingMatter)
                    {
                        Log.Error(errorInDeletingMatter, "Error in Deleting Matter: {0} for User: {1}", matter.MatterId, _sourceUserEmail);
                    }
                }
                //Process Cancelled in case of error
                throw;
            }
            return currentMatter;
        }

        /// <summary>
        /// Closes the matter and then deletes it. It returns the deleted matter, or null when the
        /// id is empty, closing returns null, the closed state does not match, or deletion returns
        /// null.
        /// </summary>
        private Matter DeleteMatter(string matterId)
        {
            Matter currentMatter = null;
            // An empty id skips both service calls and gives null.
            if (!string.IsNullOrEmpty(matterId))
            {
                try
                {
                    Log.Trace($"Closing and Deleting Matter: {matterId}");
                    Matter matter = _googleVaultService.CloseMatter(matterId);

                    if (matter != null)
                    {
                        Log.Trace($"Matter Closed | {matterId} | {matter.Name} | {matter.State}");
                        // This check ignores case, and deletion is tried only after closing gives
                        // this state.
                        if (matter.State.Equals(Resources.MatterCloseState, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Trace($"Matter Deleting | {matterId} | {matter.Name} | {matter.State}");
                            currentMatter = _googleVaultService.DeleteMatter(matterId);
                            if (currentMatter != null)
                            {
                                Log.Trace($"Matter Deleted | {matterId} | {currentMatter.Name} | {currentMatter.State}");
                            }
                            else
                            {
                                Log.Trace($"Matter could not be used | {matterId} | {matter.Name}");
                            }
                        }
                    }
                    else
                    {
                        Log.Trace($"Matter could not be closed | {matterId}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error in Closing and Deleting Matter: {0}", matterId);
                    // The exception is thrown again, so DeleteMatters ends its pass and the
                    // creation cleanup logs the failure.
                    throw;
                }
            }
            return currentMatter;
        }
        /// <summary>
        /// Picks the configured date range for the migration type: the from date when isFromDate is
        /// true, otherwise the to date. For example, Chat with false gives ChatMessagesToDate.
        /// </summary>
        private DateTime GetQueryStartDate(VaultMigrationType queryType, bool isFromDate)
        {
            var fromDate = DateTimeUtility.EpochTime;
            switch (queryType)
            {
                case VaultMigrationType.Mail:
                    fromDate = isFromDate ? _appConfiguration.EmailFromDate : _appConfiguration.EmailToDate;
                    break;
                case VaultMigrationType.Chat:
                    fromDate = isFromDate ? _appConfiguration.ChatMessagesFromDate : _appConfiguration.ChatMessagesToDate;
                    break;
                case VaultMigrationType.Drive:
                    fromDate = isFromDate ? _appConfiguration.DocumentsFromDate : _appConfiguration.DocumentsToDate;
                    break;
                // Any other type keeps the epoch time set at the start of the method.
                default:
                    break;
            }
            return fromDate;
        }
    }
}
