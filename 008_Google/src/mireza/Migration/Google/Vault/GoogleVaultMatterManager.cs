namespace mireza.Migration.Google.Vault
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using mireza.Common;
    using mireza.Migration.Core;

    using global::Google.Apis.Vault.v1.Data;

    using Newtonsoft.Json;

    using NLog;

    /// <inheritdoc cref="IGoogleVaultMatterManager"/>
    public class GoogleVaultMatterManager : IGoogleVaultMatterManager
    {
        private static readonly Logger logger = LogManager.GetLogger("GoogleVaultMatterManager");

        private readonly Configuration configuration;

        private readonly string importUserId;

        private readonly string exportUserEmail;

        private readonly IGoogleVaultService vaultService;

        private readonly IGoogleVaultDbAccess dbAccess;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleVaultMatterManager"/> class.
        /// </summary>
        /// <param name="configuration">
        /// The app configuration.
        /// </param>
        /// <param name="importUserId">
        /// The import user email address or identifier that will be used to
        /// import the migrated user's mail.
        /// </param>
        /// <param name="exportUserEmail">
        /// The email address of the user to export.
        /// </param>
        /// <param name="vaultService">
        /// The Google vault service provider.
        /// </param>
        /// <param name="dbAccess">
        /// The data store access provider.
        /// </param>
        public GoogleVaultMatterManager(
            Configuration configuration,
            string importUserId,
            string exportUserEmail,
            IGoogleVaultService vaultService,
            IGoogleVaultDbAccess dbAccess)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(importUserId, nameof(importUserId));
            ThrowIf.Argument.IsEmpty(exportUserEmail, nameof(exportUserEmail));
            ThrowIf.Argument.IsNull(vaultService, nameof(vaultService));
            ThrowIf.Argument.IsNull(dbAccess, nameof(dbAccess));
            this.configuration = configuration;
            this.importUserId = importUserId;
            this.exportUserEmail = exportUserEmail;
            this.vaultService = vaultService;
            this.dbAccess = dbAccess;
        }

        /// <inheritdoc cref="IGoogleVaultMatterManager.DeleteExistingMattersAndExportsForUser"/>
        public void DeleteExistingMattersAndExportsForUser()
        {
            this.DeleteExistingMattersAndExportsForUserInternal();
        }

        /// <inheritdoc cref="IGoogleVaultMatterManager.CreateMatter"/>
        public InternalMatter CreateMatter(string identifier, string corpus, string searchTerm, IEnumerable<VaultExportSearchQuery> exportQueries)
        {
            ThrowIf.Argument.IsEmpty(identifier, nameof(identifier));
            ThrowIf.Argument.IsEmpty(corpus, nameof(corpus));
            ThrowIf.Argument.IsEmpty(exportQueries, nameof(exportQueries));

            return this.CreateMatterInternal(identifier, corpus, searchTerm, exportQueries);
        }

        /// <summary>
        /// delete all existing matters.
        /// </summary>
        private void DeleteExistingMattersAndExportsForUserInternal()
        {
            // in this case ignore all errors as we just want to cleanup.
            try
            {
                var matters = this.dbAccess.GetMatters(this.importUserId);

                foreach (var matter in matters)
                {
                    // close and delete the remote matter.
                    var remoteMatter = this.CloseDeleteMatterExport(matter.MatterId, null);

                    // The stored record is removed only when the remote matter reports DELETED, so
                    // matters that failed to delete are retried next time.
                    if (remoteMatter != null && remoteMatter.State == "DELETED")
                    {
                        this.dbAccess.DeleteMatter(matter.Id, this.importUserId);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "DeleteExistingMattersAndExportsForUser: " + this.exportUserEmail);
            }
        }

        /// <summary>
        /// Create a matter for the import process.
        /// </summary>
        /// <param name="identifier">
        /// The import Id.
        /// </param>
        /// <param name="corpus">
        /// The corpus to export.
        /// </param>
        /// <param name="searchTerm">
        /// The item search term.
        /// </param>
        /// <param name="exportQueries">
        /// The export Queries.
        /// </param>
        /// <returns>
        /// Google Matter.
        /// </returns>
        private InternalMatter CreateMatterInternal(
            string identifier,
            string corpus,
            string searchTerm,
            IEnumerable<VaultExportSearchQuery> exportQueries)
        {
            InternalMatter internalMatter = null;
            Matter matter = null;

            try
            {
                // Export date.
                var dateCreated = DateTime.Now;

                // define the details of the request.
                var matterSearchQuerySummary = new VaultExportSearchQuery
                                     {
                                         Account = this.exportUserEmail,
                                         StartDate = this.configuration.EmailFromDate,
                                         EndDate = this.configuration.EmailToDate,
                                         TimeZone = this.configuration.GoogleVaultExportTimeZone,
                                         Corpus = corpus,
                                         DataScope =
                                             EnumNameConverter.GetDescription(
                                                 typeof(GoogleVaultExportDataScopeTypes),
                                                 this.configuration.GoogleVaultExportDataScope),
                                         SearchTerm = searchTerm,
                                         SearchMethod = "ACCOUNT",
                                         DateCreated = dateCreated
                                     };

                // The summary of the request is stored with the matter as JSON, separate from the
                // per-export queries.
                var matterSummaryJSON = JsonConvert.SerializeObject(matterSearchQuerySummary);

                // save the matter.
                matter = this.vaultService.CreateMatter(identifier, matterSummaryJSON);
                if (matter != null)
                {
                    foreach (VaultExportSearchQuery exportQuery in exportQueries)
                    {
                        var exportId = this.vaultService.CreateExport(
                            matter.MatterId,
                            exportQuery);

                        // Each export query gets its service-assigned id written back; these ids
                        // later become the polling queue.
                        if (!string.IsNullOrEmpty(exportId))
                        {
                            exportQuery.Id = exportId;
                        }
                        else
                        {
                            // One missing export id aborts the whole matter; the catch below rolls
                            // the matter back.
                            throw new Exception($"Missing export job id for matter {matter.MatterId}");
                        }
                    }

                    // save matter dbAccess.
                    internalMatter = new InternalMatter(this.configuration, this.importUserId)
                                         {
                                             Id = identifier,
                                             MatterId = matter.MatterId,
                                             Name = matter.Name,
                                             Description = matter.Description,
                                             DateCreated = dateCreated,
                                             Exports = exportQueries.ToList()
                                         };

                    // Only saved once every export was created, so a stored matter always has ids
                    // for all its exports.
                    this.dbAccess.SaveMatter(internalMatter);
                }
            }
            catch (Exception exception)
            {
                logger.Warn(string.Format("CreateMatter: Error export matter for {0} : {1}", this.exportUserEmail, exception));
                
                // rollback in the event of issues.
                if (matter != null)
                {
                    try
                    {
                        this.CloseDeleteMatterExport(matter.MatterId, exportQueries);
                    }
                    catch (Exception)
                    {
                        // ignored.
                        logger.Warn(string.Format("CreateMatter: Error removing matter {0} for {1} error {2}", matter.MatterId, this.exportUserEmail, exception));
                    }
                }

                throw;
            }

            return internalMatter;
        }

        /// <summary>
        /// Close and delete the matter.
        /// </summary>
        /// <param name="matterId">
        /// The matter Id.
        /// </param>
        /// <param name="exportQueries">
        /// The export Queries to be removed.
        /// </param>
        /// <returns>
        /// The deleted matter.
        /// </returns>
        private Matter CloseDeleteMatterExport(string matterId, IEnumerable<VaultExportSearchQuery> exportQueries)
        {
            Matter deletedMatter = null;
            if (!string.IsNullOrEmpty(matterId))
            {
                // close the matter.
                Matter closedMatter = this.vaultService.CloseMatter(matterId);

                // delete the matter once it is closed.
                if (closedMatter != null && closedMatter.State.Equals("CLOSED", StringComparison.OrdinalIgnoreCase))
                {
                    deletedMatter = this.vaultService.DeleteMatter(matterId);
                    // This line assumes the delete call returned a matter; a null would throw
                    // here.
                    logger.Trace("CloseDeleteMatterExport: Matter " + deletedMatter.Name + " " + deletedMatter.State);
                }
            }

            return deletedMatter;
        }
    }
}
