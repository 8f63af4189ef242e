/*
 * Exports the Google Sites of one user. Export lists the sites of the configured export domain and
 * runs ProcessEntry on each. A site is exported only when its ACL names the user's export address
 * as owner; it is then handed to a SitesItemExporter and its ItemResultExport is saved. Export
 * sets statistics, which ProcessEntry and SaveException both update.
 */
using System;
using Google.GData.AccessControl;
using Google.GData.Client;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using mireza.Migration.Google.Sites;
using NLog;

sealed class SitesExporter : GMailServiceBase
{
	protected UserConfiguration userConfiguration;
	/// <summary>
	/// Counts the sites whose SitesItemExporter.Save returned true.
	/// </summary>
	protected int savedCount;
	private HybridSet<string> processedItems;
	private UserStatistics statistics;


	internal SitesExporter(Configuration c, UserConfiguration i, GMailSitesService gSitesService)
		: base(c)
	{
		this.userConfiguration = i;
		this.ContextName = i.ImportName;
		this.GMailService = gSitesService;
		this.processedItems = new HybridSet<string>(true);
	}

	private static Logger logger = LogManager.GetLogger(StringResolver.GetString(1459993990));
	public void FetchSites(string domain, string user)
	{
		((GMailSitesService)this.GMailService).GetSites(user);
	}
	public void Export(UserStatistics statistics)
	{
		this.statistics = statistics;
		try
		{
			logger.Debug(StringResolver.GetString(1459994025));

			var items = ((GMailSitesService) GMailService).GetSites(Config.GoogleExportDomain);

			foreach (var item in items)
			{
				ProcessEntry(item);
			}
		}
		catch (Exception ex)
		{
			logger.Warn(ex, StringResolver.GetString(1459993943) + ex.Message);
			// Any failure while listing or processing ends the whole export as a
			// SitesExporterException whose message appends the original message.
			throw new SitesExporterException(StringResolver.GetString(1459993943) + ex.Message);
		}
	}

	private void ProcessEntry(SitesEntry item)
	{
		// owner is the self link with its query and fragment stripped. It appears only in the
		// debug output.
		var owner = new Uri(item.SelfUri.Content).GetLeftPart(UriPartial.Path);
		logger.Debug(StringResolver.GetString(1459993881), owner, AtomEntryXmlWriter.ToXmlString(item));
		var itemHistoryUid = item.SelfUri.Content;
		// A site already in history or already in processedItems is skipped without a new result.
		if (!ItemExporterBase.ContinueMigration(Config, itemHistoryUid, processedItems, MessageType.Site, statistics, ContextName))
		{
			logger.Debug(StringResolver.GetString(1459993913) + item.Title.Text + StringResolver.GetString(1459993821));
			return;
		}
		var itemResult = ItemExporterBase.GetItemResultExport(Config, itemHistoryUid, ContextName, MessageType.Site);
		itemResult.Details = string.Format(StringResolver.GetString(1459993799), item.Title == null ? StringResolver.GetString(1460002138) : item.Title.Text);
		// This export-direction address is compared case-insensitively with each ACL scope value.
		var to = GoogleAddressUtil.GetEmail(this.userConfiguration, this.Config, Direction.Export);
		var foundAsOwner = false;
		try
		{
			// The owner of a site is identified by an ACL entry whose user scope value equals the owner's email address
			var acl = this.GetAclFeed(item.AccessControlList);
			if (acl != null)
			{
				logger.Debug(StringResolver.GetString(1459993837) + item.Title.Text);
				foreach (AclEntry entry2 in acl.Entries)
				{
					if (entry2.Role.Value.Equals(StringResolver.GetString(1459993738))
						&& entry2.Scope.Type == StringResolver.GetString(1460007483)
						&& entry2.Scope.Value.Equals(to, StringComparison.InvariantCultureIgnoreCase))
					{
						foundAsOwner = true;
						logger.Debug(StringResolver.GetString(1459993790) + entry2.Scope.Value);
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			// ACL failures are saved with ignoreForbidden set. A parsed 403 therefore leaves no
			// error entry or failure count, and foundAsOwner stays false.
			SaveException(itemHistoryUid, itemResult, ex, true);
		}
		try
		{
			if (foundAsOwner)
			{
				logger.Debug(StringResolver.GetString(1459993679) + item.Title.Text);
				var saveSuccessful = true;
				using (var sitesItem = new SitesItemExporter(Config, userConfiguration, itemHistoryUid))
				{
					if (sitesItem.ItemHasBeenProcessed(ContextName))
					{
						itemResult.Code = 201;
						itemResult.Reason = StringResolver.GetString(1459993709);
					}
					else if (sitesItem.ExportSite(item, this.GetAclFeed(item.AccessControlList)))
					{
						if (sitesItem.Save(statistics, true))
						{
							savedCount += 1;
						}
						else
						{
							saveSuccessful = false;
						}
					}
					// saveSuccessful is cleared only when Save fails. An already processed site,
					// or an ExportSite that returns false, still saves itemResult and counts as an
					// export success.
					if (saveSuccessful)
					{
						itemResult.Save(true);
						this.statistics.OtherExportSuccess += 1;
					}
				}
			}
			else
			{
				logger.Debug(StringResolver.GetString(1459993623) + item.Title.Text + StringResolver.GetString(1459993610) + to + StringResolver.GetString(1459993560));
			}
		}
		catch (Exception ex)
		{
			SaveException(itemHistoryUid, itemResult, ex, false);
		}
	}

	private void SaveException(string itemHistoryUid, ItemResultExport itemResult, Exception ex, bool ignoreForbidden)
	{
		var code = 500;
		var msg = ex.Message;
		// Only an exception whose type is exactly GDataRequestException and that has an inner
		// exception is parsed for a code and reason. Anything else, or an unparsable response, is
		// saved as 500 with the exception's message.
		if (ex.GetType() == typeof(GDataRequestException) && ex.InnerException != null)
		{
			var result = ParseBatchResult(ex.InnerException.Message, ((GDataRequestException)ex).ResponseString);
			if (result != null)
			{
				code = result.Code;
				msg = result.Reason;
				if (ignoreForbidden && code == 403 /* Forbidden */ )
				{
					return;
				}
			}
		}
		// Each saved error counts once as an other-export failure.
		++statistics.OtherExportFailure;
		ItemExporterBase.SaveItemError(itemResult, ContextName, itemHistoryUid, MessageType.Site, code, msg, ex);
	}

	public void GrantAccess(string scope, string role, string user)
	{
		this.AddAclEntry(scope, role, StringResolver.GetString(1460007483), user, true);
	}
}
