/*
 * Saves each scanned mailbox's mail totals, folders and errors into three stores that the
 * constructor opens, one per entity type; it also runs the statistics table's creation query, so
 * the constructor must run before anything else. Append reduces one user's items to a single
 * EmailScanStatisticsEntity, saves it, and writes the report row from that saved entity. It then
 * bulk-inserts the folders of each item. TrackError writes one error row per call and does not
 * touch the other two stores.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;
using mireza.Migration.Core.EnvironmentScan.Statistics.Mail;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.EnvironmentScan.Statistics.Models;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
	public class EmailStatsAggregator : IEmailStatsAggregator
	{
		readonly Configuration configuration;
		private readonly IDbAccess errorDb;
		private readonly IDbAccess folderDb;
		private readonly IDbAccess statisticsDb;

		public EmailStatsAggregator(Configuration configuration, IDbAccessCreator dbAccessCreator)
		{
			this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			if (dbAccessCreator == null)
			{
				throw new ArgumentNullException(nameof(dbAccessCreator));
			}

			string appName = this.configuration.ApplicationName;
			this.errorDb = dbAccessCreator.Create(configuration, typeof(EmailScanErrorEntity), appName, true, false);
			this.folderDb = dbAccessCreator.Create(configuration, typeof(EmailScanFolderEntity), appName, true, false);
			// The table the aggregator's mail totals query reads (emailscan_statistics), in the
			// statistics rows' store.
			this.statisticsDb = dbAccessCreator.Create(configuration, typeof(EmailScanStatisticsEntity), appName, true, false);
			this.statisticsDb.ExecuteCustomQuery(EmailStatisticsModel.CreateTableQuery);
		}

		/// <summary>
		/// Each total below walks items again, so the sequence must give the same items on every
		/// pass or the totals will disagree with each other.
		/// </summary>
		public void Append(ItemToScan user, IEnumerable<EmailScanItem> items)
		{
			// With null items nothing is written, not even a zero row. An empty sequence still
			// writes a row, with counts and sizes of 0 and null dates, because Min and Max over
			// DateTime? return null on empty input.
			if (items == null)
			{
				return;
			}

			// Worked case: three items, one with two folders, sizes 100, 200 and 300, give
			// TotalEmails 3, TotalSize 600 and MultipleLabelsOrFolders 1.
			var statistics = new EmailScanStatisticsEntity(this.configuration, user.ItemKey.ToString(),
				user.ExportUserName)
				{
					TotalEmails = items.Count(),
					Archived = items.Count(o => o.IsArchived),
					Encrypted = items.Count(o => o.IsEncrypted),
					OldestItem = items.Min(o => o?.Date),
					NewestItem = items.Max(o => o?.Date),
					TotalSize = items.Sum(o => o.Size),
					AttachmentsSize = items.Sum(o => o.AttachmentsSize),
					MultipleLabelsOrFolders = items.Count(o => o.FoldersOrLabels?.Count > 1),
					MailboxType = user.MailboxType,
					HasArchiveMailbox = user.HasArchiveMailbox
				};
			// Save runs first, so the report row takes its id and totals from the stored entity.
			statistics.Save();
			// The mailbox's row of the report table, under the scan's (application's) id.
			this.statisticsDb.ExecuteCustomQuery(EmailStatisticsModel.InsertQuery, new Dictionary<string, object>
			{
				{ "@id", statistics.Id },
				{ "@" + nameof(ParameterValues.RequestId), this.configuration.ApplicationName },
				{ "@totalemails", statistics.TotalEmails },
				{ "@bytesize", statistics.TotalSize }
			});


			// One BulkInsert per item: a folder that appears on several items is passed once for
			// each item. Items with no folder list add nothing.
			foreach (var item in items.Where(o => o != null))
			{
				if (item.FoldersOrLabels == null)
				{
					continue;
				}

				var folders = item.FoldersOrLabels.Select(o => new EmailScanFolderEntity()
				{
					Id = o.Key,
					Name = o.Name,
					IsReserved = o.IsReserved,
					IsShared = o.IsShared,
					IsSubFolderOfInbox = o.IsSubFolderOfInbox,
					UserId = user.ItemKey.ToString()
				}).Select(o => o.AsDictionary()).ToList();

				this.folderDb.BulkInsert(folders);
			}
		}

		/// <summary>
		/// Error rows take the export user name as UserId, while folder rows use ItemKey.
		/// </summary>
		public void TrackError(ItemToScan item, string errorMessage, bool userLevelError)
		{
			var entity = new EmailScanErrorEntity()
			{
				Id = Guid.NewGuid().ToString(),
				Message = errorMessage,
				UserId = item.ExportUserName,
				ScanType = ScanType.Mail,
				UserLevelError = userLevelError
			};

			this.errorDb.Save(entity);
		}
	}
}
