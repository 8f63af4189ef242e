/*
 * Copies Google Sites from the export domain to the import domain for one user, driven by site
 * records marked READY in the local store. Each site is handled under a named mutex keyed on a
 * SHA1 of its URI plus the application name. The target URI is derived by swapping the export
 * domain for the import domain; if no site is found there, the importing user may get temporary
 * owner rights on the origin site through a SitesExporter, the site is created, its ACL entries
 * are copied, and the temporary right is removed in a finally block. Each outcome is recorded
 * through ItemResultsHelper as 200, 201 or 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using mireza.Migration.Google.Sites;
using Google.GData.Client;

/// <summary>Sites importer that uses the GData Sites API.</summary>
internal sealed class SitesImporter : GMailServiceBase
{
    /// <summary>The user configuration.</summary>
    private readonly UserConfiguration _userConfiguration;

    /// <summary>The exporter used to grant and remove access on the origin site.</summary>
    private SitesExporter _exporter;

    /// <summary>The sites service.</summary>
    private readonly GMailSitesService _sitesService;

    /// <summary>The current user email address.</summary>
    private readonly string _userAddress;

    /// <summary>The logger.</summary>
    private static NLog.Logger logger = NLog.LogManager.GetLogger("SitesService");

    /// <summary>Initializes a new instance of the <see cref="SitesImporter"/> class.</summary>
    /// <param name="configuration">The server configuration.</param>
    /// <param name="userConfiguration">The user configuration.</param>
    /// <param name="sitesService">The sites service.</param>
    public SitesImporter(Configuration configuration, UserConfiguration userConfiguration, GMailSitesService sitesService) : base(configuration)
    {
        this._userConfiguration = userConfiguration;
        this.ContextName = userConfiguration.ImportName;
        this.GMailService = sitesService;
        this._userAddress = GoogleAddressUtil.GetEmail(
            this._userConfiguration,
            this.Config,
            Direction.Importing);
        // Same object as the sitesService argument, kept with its concrete type so GetSite can be
        // called.
        this._sitesService = (GMailSitesService)this.GMailService;
    }

    /// <summary>Creates the exporter for the origin account.</summary>
    /// <returns>The exporter.</returns>
    private SitesExporter CreateExporter()
    {
        // The exporter works against the origin account, so it gets its own sites service built
        // for the export-side address of the same user.
        var exportService = new GMailSitesService(
            this.Config,
            GoogleAddressUtil.GetEmail(this._userConfiguration, this.Config, Direction.Exporting),
            true);
        return new SitesExporter(this.Config, this._userConfiguration, exportService);
    }

    /// <summary>Imports the site and its content.</summary>
    /// <param name="stats">The statistics.</param>
    public void ImportSites(UserStatistics stats)
    {
        try
        {
            // A fresh exporter is created on every ImportSites call and shared by all sites in
            // this run.
            this._exporter = this.CreateExporter();
            var siteStore = DbAccessFactory.Create(this.Config, typeof(InternalSite), this.ContextName, true, false);
            var siteIds = new List<string>(siteStore.GetEntries(ProcessingConstants.READY, this.ContextName).Select(x => x.Id));
            logger.Debug($"Retrieved a list of {siteIds.Count} number of sites to import.");

            foreach (var id in siteIds)
            {
                // Checked between sites only, so a stop request lets the current site finish; the
                // thrown BatchException is logged and rethrown by the catch below.
                if (Controller.Stop)
                {
                    throw new BatchException("Forced Stop.");
                }

                var internalSite = new InternalSite(this.Config, this.ContextName);
                internalSite.Load(id);
                var lockReference = $"siterefresh_{StringUtil.SHA1(internalSite.Uri)}";

                // The lock name combines a SHA1 of the site URI with the application name, so
                // concurrent imports of the same source site run one at a time.
                MutexLocker.LockAndExecute(() => this.ImportSiteEntry(internalSite, stats, siteStore), lockReference + this.Config.ApplicationName, -1);
            }

            // Manage memory.
            MemoryUtils.FlushMemory(true, logger);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to import sites: " + ex.Message);
            throw;
        }
    }

    /// <summary>Imports a single site.</summary>
    /// <param name="internalSite">The internal site.</param>
    /// <param name="stats">The statistics.</param>
    /// <param name="importStore">The import store.</param>
    private void ImportSiteEntry(InternalSite internalSite, UserStatistics stats, IDbAccess importStore)
    {
        logger.Debug("Importing Site: " + internalSite.Title);
        var backup = false;

        try
        {
            var resultText = "Imported Okay";
            var resultCode = 200;
            // IsNewLocation returns true when the site is already found at the target, so this
            // branch runs only for sites not yet there.
            if (!IsNewLocation(internalSite))
            {
                // Owner rights on the origin site are granted only when the importing user lacks
                // them, and backup records that the grant must be undone in finally whether
                // creation succeeds or fails.
                if (!this.HasAclForUser(internalSite, this._userAddress, "owner"))
                {
                    logger.Trace("Creating new location: " + this._userAddress);
                    this._exporter.GrantAccess(internalSite.AclUri, this._userAddress, "owner");
                    backup = true;
                }
                else
                {
                    logger.Trace("Location already exists: " + this._userAddress);
                }

                var site = this.CreateSite(internalSite);
                this.MergeAclAndImportToSite(internalSite.AclList, site);
            }
            else
            {
                // A site already at the target is reported as 201 and its ACLs are not merged
                // again.
                resultText = "Already exists";
                resultCode = 201;
                logger.Debug("Site already imported: " + internalSite.Title + ". Will not create it again.");
            }

            ItemResultsHelper.ProcessResults(
                this.Config,
                importStore,
                stats,
                new[]
                {
                    new BatchResult
                        {
                            Id = internalSite.Id,
                            Code = resultCode,
                            Reason = resultText
                        }
                },
                MessageType.Site,
                new IImportMessage[] { new ImportMessageBase(internalSite.Id, 0L) },
                this.ContextName,
                false,
                false);
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "Failed to create a Site: " + ex.Message);
            // Any failure, including the URI check in IsNewLocation, is recorded as a 500 with the
            // exception message and the remaining sites still run.
            ItemResultsHelper.ProcessResults(
                this.Config,
                importStore,
                stats,
                new[] { new BatchResult { Id = internalSite.Id, Code = 500, Reason = ex.Message } },
                MessageType.Site,
                this.ContextName);
        }
        finally
        {
            if (backup)
            {
                this._exporter.DeleteAcl(internalSite.AclUri, this._userAddress);
            }
        }
    }

    /// <summary>Creates a site.</summary>
    /// <param name="internalSite">The internal site.</param>
    /// <returns>The site instance.</returns>
    private SitesEntry CreateSite(InternalSite internalSite)
    {
        logger.Debug("Name: " + internalSite.Uri);
        // The title is the last path segment of the source URI, so a URI ending in /team-notes
        // gives team-notes; with no slash, or a trailing slash that leaves it empty, the stored
        // title is used.
        var siteEntry = new SitesEntry
        {
            Title = { Text = internalSite.Uri.LastIndexOf('/') != -1 ? internalSite.Uri.Substring(internalSite.Uri.LastIndexOf('/') + 1) : internalSite.Title }
        };

        if (string.IsNullOrEmpty(siteEntry.Title.Text))
        {
            siteEntry.Title.Text = internalSite.Title;
        }

        logger.Debug("Create Site: " + internalSite.Uri);
        var groupLink = new AtomLink(internalSite.Uri) { Rel = "AddTo", Type = "application/atom+xml" };
        siteEntry.Links.Add(groupLink);

        // The new site is inserted into the site feed of the importing user's email domain.
        var dataUri = new Uri(string.Format("{0}://sites.google.com/feeds/site/{1}", "https", StringUtil.GetEmailDomainPart(this._userAddress)));

        var site = this.InsertEntry(dataUri, siteEntry) as SitesEntry;

        // Validates titles
        if (internalSite.Title != site.Title.Text)
        {
            try
            {
                // When the created site's title differs from the original, the entry is re-read
                // and its title overwritten; an Etag of * lets the update apply to whatever
                // version the server holds. A failed update only logs a warning, and the site as
                // inserted is returned.
                var updatedEntry = this._sitesService.GetSite(new Uri(site.EditUri.Content));
                updatedEntry.Title.Text = internalSite.Title;
                updatedEntry.Etag = "*";
                return this.UpdateEntry(updatedEntry) as SitesEntry;
            }
            catch (Exception iex)
            {
                logger.Warn("Could not update the title with the original for: " + internalSite.Title + ". Reason is: " + iex.Message);
            }
        }

        return site;
    }

    /// <summary>Merges the acl and import to site.</summary>
    /// <param name="aclList">The acl list.</param>
    /// <param name="siteEntry">The site entry.</param>
    private void MergeAclAndImportToSite(List<AclItem> aclList, SitesEntry siteEntry)
    {
        // A null or empty list adds nothing. Each user is domain-rewritten first, and the
        // importing user is skipped after rewriting, compared without regard to case.
        if (aclList != null && aclList.Count > 0)
        {
            var aclUri = siteEntry.AccessControlList;
            var user = string.Empty;
            foreach (var acl in aclList)
            {
                user = acl.User;
                DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.User, this.Config, null);

                // Skip the current user add
                if (!user.Equals(this._userAddress, StringComparison.InvariantCultureIgnoreCase))
                {
                    logger.Debug($"Acl to to be added is {acl}");
                    this.AddAclEntry(aclUri, user, acl.Scope, acl.Role);
                }
            }
        }
    }

    /// <summary>The is new location.</summary>
    /// <param name="internalSite">The internal site.</param>
    /// <returns>True if the location already exists.</returns>
    private bool IsNewLocation(InternalSite internalSite)
    {
        var exists = false;

        Uri uri;
        var otherUri = string.Empty;
        // The source URI must start with the site feed prefix of the export domain; that prefix is
        // swapped for the import domain's, so .../site/{export}/name becomes
        // .../site/{import}/name. Any other start throws SitesImporterException.
        var uriBreakPoint = string.Format("{0}://sites.google.com/feeds/site/{1}", "https", this.Config.GoogleExportDomain);
        if (internalSite.Uri.StartsWith(uriBreakPoint))
        {
            otherUri = string.Format("{0}://sites.google.com/feeds/site/{1}", "https", this.Config.ImportDomain) + internalSite.Uri.Substring(uriBreakPoint.Length);

            logger.Debug("Creating ACL URI: " + otherUri);
            uri = new Uri(otherUri);
        }
        else
        {
            throw new SitesImporterException(string.Format("Failed to create a valid acl URI this format should start with: {0}", uriBreakPoint));
        }

        try
        {
            // Finding the site means it already exists at the target. Only a GDataRequestException
            // wrapping a WebException whose HTTP response is 404 is read as absent; any other
            // error is rethrown.
            this._sitesService.GetSite(uri);
            logger.Debug("Location already exists for: " + otherUri);
            exists = true;
        }
        catch (GDataRequestException grex)
        {
            if (grex.InnerException == null || !(grex.InnerException is System.Net.WebException webException) || !(webException.Response is System.Net.HttpWebResponse response) || response.StatusCode != System.Net.HttpStatusCode.NotFound)
            {
                throw;
            }

            logger.Debug("Missing in the new location: " + otherUri);
            exists = false;
        }

        return exists;
    }
}
