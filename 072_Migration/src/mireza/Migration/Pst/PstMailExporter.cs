/*
 * Exports mail items from a PST file to the migration target, either as a full pass or as a retry
 * of earlier failures. Each pass first builds a map from PST folder id to target folder info that
 * keeps only the folders the configuration allows, and items whose parent folder is not in that
 * map are skipped. Items are read one child index at a time and converted to MIME. Each then gets
 * a migration id and is checked against ids this instance has already seen, the date range, the
 * migration history and the destination before a mail exporter sends it. The failure record made
 * for each item stores its folder id and file path, and the retry pass uses these to find the
 * folder again.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using Independentsoft.Email.Mime;
using Independentsoft.Msg;
using Independentsoft.Pst;
using NLog;
using G = mireza.Migration.Pst.G;

#endregion

namespace mireza.Migration.Pst
{
	public class PstMailExporter
	{
		private readonly UserConfiguration user;
		private readonly UserStatistics statistics;
		/// <summary>
		/// Migration ids already handled by this instance. It lives as long as the exporter, so an
		/// id seen in one PST or retry pass is skipped in any later pass on the same instance.
		/// </summary>
		private readonly HybridSet<string> processedIds;
		/// <summary>
		/// Stays null until ExtractFolderStructure runs. It is rebuilt for each opened file, and
		/// ExportItem relies on it to resolve each item's parent folder.
		/// </summary>
		private Dictionary<long, FolderInfo> folders = null;
		private static readonly Logger logger = LogManager.GetLogger(G._(27244025));
		private readonly IImportMonitor monitor;
		private readonly Configuration configuration;

		private readonly IFailedItemManager failedItemManager;

		public PstMailExporter(Configuration configuration, UserConfiguration user, UserStatistics statistics,
			IImportMonitor monitor, IFailedItemManager failedItemManager)
		{
			this.configuration = configuration;
			this.user = user;
			this.statistics = statistics;
			processedIds = new HybridSet<string>(false);
			this.monitor = monitor;
			this.failedItemManager = failedItemManager;
		}

		/// <summary>
		/// Exports the mail of one PST file: the folder map is built first (names, types and the
		/// folders left out), then every mapped folder is walked item by item.
		/// </summary>
		public void ProcessPst(string filePath)
		{
			using (var pstFile = new PstFile(filePath, Encoding.GetEncoding(configuration.PstEncoding)))
			{
				statistics.UpdateStatus("Exporting PST mail", MigrationState.InProgress);
				ExtractFolderStructure(pstFile);

				// The keys are copied to a list before the loop. Each mapped folder, the mailbox
				// root included, is processed on its own, because ProcessFolder does not descend
				// into subfolders.
				foreach (var folderId in folders.Keys.ToList())
				{
					if (Controller.Stop) return;

					var folder = pstFile.GetFolder(folderId);
					if (folder != null) ProcessFolder(folder, filePath);
				}
			}
		}

		private void ProcessFolder(Folder folder, string parentPath)
		{
			// Items are read one child index at a time, so a corrupt entry fails alone. Its error
			// is recorded and the loop moves on to the next index.
			for (var i = 0; i < folder.ChildrenCount; i++)
			{
				IList<Item> items;
				try
				{
					items = folder.GetItems(i, i + 1);
				}
				catch (Exception ex)
				{
					logger.Warn(G._(27245313), i, ex.Message);
					ItemResult.SaveMessageError(configuration, statistics, user.ImportName, G._(27245264) + i + G._(27245293) + ex.Message + G._(27245259), ex, null);
					continue;
				}

				if (items != null)
					for (var j = 0; j < items.Count; j++)
					{
						if (Controller.Stop) return;

						if (items[j] != null) ExportItem(items[j], folder, parentPath);
					}

				// Memory is flushed on indices 0, 10, 20 and so on, so a folder with 25 children
				// is flushed three times.
				if (i % 10 == 0) MemoryUtils.FlushMemory(true);
			}
		}

		private void ExtractFolderStructure(PstFile pstFile)
		{
			// The mailbox root id is kept so that it is mapped once as the root entry and skipped
			// when it turns up among other folders' children.
			var mailboxId = pstFile.MailboxRoot.Id;

			var root = new FolderInfo
			{
				Name = PstMigrationHelper.GetRootFolderName(configuration),
				SourceName = string.Empty,
				Type = PstFolderType.Root
			};
			folders = new Dictionary<long, FolderInfo>
			{
				{
					pstFile.MailboxRoot.Id, root
				}
			};
			ExtractFolderStructure(pstFile.MailboxRoot, root, mailboxId);

			// Top-level folders of the file other than the mailbox root are mapped under their own
			// display names as personal mail, and their subtrees are mapped below them.
			foreach (var folder in pstFile.Root.GetFolders(false))
			{
				if (folder.Id == mailboxId)
					//skip mailbox root folder
					continue;

				var f = new FolderInfo
				{
					Name = folder.DisplayName,
					SourceName = folder.DisplayName,
					Type = PstFolderType.PersonalMail
				};

				folders.Add(folder.Id, f);

				ExtractFolderStructure(folder, f, mailboxId);
			}
		}

		/// <summary>
		/// Maps the allowed children of a folder and then recurses into them. A child is dropped
		/// when it is the mailbox root, when the wrapper is not valid, or when migration of its
		/// name and type under this parent type is not allowed. Nothing below a dropped child is
		/// mapped.
		/// </summary>
		private void ExtractFolderStructure(Folder folder, FolderInfo parent, long mailboxId)
		{
			var childFolders = folder.GetFolders();
			var validFolders = new List<Folder>(childFolders.Count);

			foreach (var childFolder in childFolders)
			{
				if (childFolder.Id == mailboxId)
					continue;

				logger.Debug(G._(51259040), childFolder.DisplayName, childFolder.ContainerClass, childFolder.ItemCount);

				if (!PstMigrationHelper.IsWrapperFolderValid(configuration, FolderWrapperExtensions.AsWrapper(childFolder)))
					continue;

				var migrationName =
					PstMigrationHelper.GetFolderNameForSourceComparison(configuration, FolderWrapperExtensions.AsWrapper(childFolder), parent);
				var type = PstMigrationHelper.GetFolderType(configuration, FolderWrapperExtensions.AsWrapper(childFolder), parent.Type);

				if (!PstMigrationHelper.AllowFolderMigration(configuration, migrationName, type, parent.Type))
					continue;

				var f = new FolderInfo
				{
					Name =
						PstMigrationHelper.GetFolderNameForMigraton(configuration, FolderWrapperExtensions.AsWrapper(childFolder), parent),
					SourceName = migrationName,
					Type = type
				};
				validFolders.Add(childFolder);
				folders.Add(childFolder.Id, f);
			}

			// Recursion starts only after all siblings are mapped, so every child already has its
			// FolderInfo to act as the parent for its own children.
			foreach (var vf in validFolders)
				if (folders.ContainsKey(vf.Id))
				{
					var f = folders[vf.Id];
					ExtractFolderStructure(vf, f, mailboxId);
				}
		}

		/// <summary>
		/// The failed-item sequence is enumerated several times (Any, the id loop and one Where per
		/// folder), so the caller must pass a sequence that can be enumerated again.
		/// </summary>
		public void ProcessFailedMessages(IEnumerable<FailedItemRetry> failedItems, string filePath)
		{
			if (!failedItems.Any())
			{
				logger.Debug(G._(27243537));
				return;
			}

			if (string.IsNullOrEmpty(filePath))
			{
				logger.Debug(G._(27244863));
				return;
			}

			using (var f = new PstFile(filePath, Encoding.GetEncoding(configuration.PstEncoding)))
			{
				statistics.UpdateStatus(G._(27244817), MigrationState.InProgress);
				ExtractFolderStructure(f);
				var entryIds = new HashSet<string>();

				// Each failed item is looked up under one source-id key, which holds the folder id
				// that CreateFailedMailItemDictionary stored when the item first failed. The
				// HashSet makes sure each folder is scanned only once.
				foreach (var failedItem in failedItems)
					if (!failedItem.SourceIds.TryGetValue(G._(27246843), out var entryId))
						logger.Debug(G._(27244484), G._(27246843));
					else
						entryIds.Add(entryId);

				foreach (var entryId in entryIds)
				{
					// Selects every failed item whose source-id values include this folder id. The
					// folder's items are then matched against the same values by Internet message
					// id.
					var fip = failedItems.Where(fi => fi.SourceIds.Values.Any(i => i.Equals(entryId)));
					ProcessFailedItemFolder(fip, f, filePath, entryId);
				}
			}
		}

		private void ProcessFailedItemFolder(IEnumerable<FailedItemRetry> failedItems, PstFile pstFile, string filePath,
			string entryId)
		{
			// The stored folder id is a string. A value that does not parse as a long is logged,
			// and that group of items is skipped.
			if (!long.TryParse(entryId, out var folderId))
			{
				logger.Debug(G._(27244415), entryId);
				return;
			}

			var folder = pstFile.GetFolder(folderId);
			if ((folder == null) || (folder.ItemCount == 0))
			{
				logger.Debug(G._(27244279), folderId);
				return;
			}

			// Counts the failed items for this folder so the scan can stop early. For example,
			// with 3 items to retry, the loop breaks once a third item has been matched and
			// exported. The check runs only after each child index is finished.
			var totalCount = failedItems.Count();
			var processed = 0;
			for (var j = 0; j < folder.ChildrenCount; j++)
			{
				IList<Item> items;
				try
				{
					items = folder.GetItems(j, j + 1);
				}
				catch (Exception ex)
				{
					logger.Warn(G._(27243903), j, ex.Message);
					ItemResult.SaveMessageError(configuration, statistics, user.ImportName, G._(27245264) + j + G._(27245293) + ex.Message + G._(27245259), ex, null);
					continue;
				}

				if (items != null)
				{
					var i = 0;
					for (; i < items.Count; i++)
					{
						if (Controller.Stop) return;

						logger.Trace(G._(27245130), items[i]?.Id, folder.Id);

						// An item matches when its Internet message id equals any source-id value
						// of any failed item in the group.
						if ((items[i] != null) && failedItems.Any(fi => fi.SourceIds.Values.Any(si => si.Equals(items[i].InternetMessageId))))
						{
							ExportItem(items[i], folder, filePath);
							processed++;
						}
					}
				}

				if (j % 10 == 0) MemoryUtils.FlushMemory(true);

				if (processed >= totalCount)
					//already retried all messages in folder
					break;
			}
		}

		/// <summary>
		/// Filters the item, builds its migration id, runs the skip checks and exports it,
		/// recording the result. The order of the checks matters: the id must be final before the
		/// dedup, history and destination lookups, which all key on it. Early returns for hidden,
		/// system, invalid or unmapped items record nothing.
		/// </summary>
		private void ExportItem(Item item, Folder folder, string filePath)
		{
			logger.Debug(G._(27244740));
			if (item.IsHidden)
			{
				logger.Debug(G._(27244632));
				return;
			}

			if (item.IsSystem)
			{
				logger.Debug(G._(27244665));
				return;
			}

			if (!PstMigrationHelper.ItemIsValid(item, configuration))
			{
				logger.Debug(G._(27244582), item.MessageClass ?? G._(57847040));
				return;
			}

			if (!folders.ContainsKey(item.ParentId))
			{
				logger.Debug(G._(27244531), item.ParentId);
				return;
			}

			MemoryUtils.CheckMemoryAvailableToPerformOperation(configuration, logger, G._(27244512));
			logger.Debug(G._(27244549), item.InternetMessageId, item.Subject);
			// The first id holds a fresh GUID, so an error raised before the real id is known is
			// still saved under a unique id.
			var result = new ItemResultExport(configuration, user.ImportName)
			{
				Id = G._(27244336) + Guid.NewGuid() + G._(27247326),
				UserId = user.ImportName,
				DetailedType = MessageType.Mail.ToString()
			};
			string originalMessageId = null;
			Independentsoft.Email.Mime.Message message;
			try
			{
				var m = item.GetMessageFile();

				message = MsgUtil.ConvertToMime(m);
				
				message.MessageID = m.InternetMessageId;
				result.Details = string.Format(G._(27244310), message.Date, message.Subject);

				originalMessageId = message.MessageID;

				// The retry record is created before any skip check. It stores the message id,
				// folder id and file path that ProcessFailedMessages needs later.
				result.FailedItem = failedItemManager.CreateFailedItemRetry(configuration,
					result.UserId, originalMessageId, MessageType.Mail,
					PSTFailedItemHelper.CreateFailedMailItemDictionary(originalMessageId, folder.Id.ToString(), filePath), statistics.UserExportName);

				// An item counts as an unspecified draft when it sits in a draft folder or its
				// MIME date is DateTime.MinValue.
				var createUnspecifiedDrafts =
					folders[item.ParentId].Type.Equals(PstFolderType.Draft) || message.Date.Equals(DateTime.MinValue);

				// When the message has no id, one is built from an MD5 of its folder id, creation
				// time and subject. This happens only if auto-generation is on, or if the item counts as
				// a draft and drafts are allowed. Otherwise the item is recorded as an error.
				if (originalMessageId == null)
				{
					if (configuration.PstAutoGenMissingMessageIds || createUnspecifiedDrafts && configuration.PstAllowDrafts)
					{
						// The hash input joins the parent folder id, the creation ticks and the
						// subject with "|", for example "8354|638000000000000000|Hi".
						var synthsizedMessageId = string.Format(G._(27244464),
							StringUtil.MD5(item.ParentId + "|" + m.CreationTime.Ticks + "|" + message.Subject, true));

						logger.Debug(G._(27244386), synthsizedMessageId);
						message.MessageID = synthsizedMessageId;
						originalMessageId = synthsizedMessageId + G._(27244219) + user.ImportName;
					}
					else
					{
						result.Id = G._(27244211) + Guid.NewGuid() + G._(27247326);
						throw new ExportException(G._(27243667));
					}
				}
				else
				{
					// With duplicates allowed, the id also carries the parent folder id, so one
					// message found in two folders gives two distinct ids and is exported twice.
					// Otherwise the second copy is caught by processedIds.
					if (configuration.PstAllowDuplicateMessages)
						originalMessageId = originalMessageId + G._(27244219) + item.ParentId + G._(27244219) + user.ImportName;
					else
						originalMessageId = originalMessageId + G._(27244219) + user.ImportName;
				}

				// Ids longer than 1024 characters are rejected. The result id is cut to its first
				// 300 characters plus a suffix so the error can still be saved.
				if (originalMessageId.Length > 1024)
				{
					logger.Error(G._(27243589), originalMessageId);
					result.Id = originalMessageId.Substring(0, 300) + G._(27243845);
					throw new ExportException(string.Format(G._(27244616), originalMessageId.Length));
				}

				logger.Debug(G._(27244374), originalMessageId);

				result.Id = originalMessageId;

				// Add returns false when the id is already in the set, which means this message
				// was handled earlier in this instance.
				if (!processedIds.Add(originalMessageId))
				{
					logger.Debug(G._(27244407), originalMessageId);
					return;
				}

				// A missing date is filled in only after the id is built, so this change has no
				// effect on a synthesized id.
				if (configuration.PstAllowDrafts)
					if (message.Date.Equals(DateTime.MinValue))
						message.Date = m.CreationTime;

				if (!MailFilter.CheckMailDateIsInRange(configuration, originalMessageId, message.Subject, message.Date))
					return;


				//check if ms-migrationhistory table is active for item history check
				if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(configuration, user.ImportName, originalMessageId))
				{
					logger.Debug(G._(27244765), originalMessageId);
					ItemResult.SaveAlreadyMigratedResult(configuration, statistics, originalMessageId,
						user.ImportName, MessageType.Mail, true, true, G._(27242983));
					return;
				}

				//check if already on the target

				if (monitor.HadDestinationItem(MessageType.Mail, originalMessageId))
				{
					logger.Debug(G._(27244689), originalMessageId);
					ItemResult.SaveAlreadyMigratedResult(configuration, statistics, originalMessageId,
						user.ImportName, MessageType.Mail, true, true, G._(27241995));
					return;
				}

				var propList = ExtractExtendedAttributes(item);
				ModifyMessageIfRequired(message);

				result.Id = originalMessageId;
				var success = true;
				// Items flagged for resend are passed to the exporter as retry items.
				var retryPst = m.MessageFlags != null && m.MessageFlags.Contains(MessageFlag.Resend);
				using (var e = new MailMessageExporter(configuration, user, message, folders[item.ParentId],
					originalMessageId, item.Categories, createUnspecifiedDrafts, retryPst, item.MessageClass))
				{
					e.SetExtendedProperties(propList);
					e.SetHeaders(item.TransportMessageHeaders);

					// The item succeeds only if both Export and Save succeed. Only then are the
					// result saved, the success counter raised and the import checked by the
					// monitor.
					if (e.Export(statistics))
					{
						if (!e.Save(statistics))

							success = false;
					}
					else
					{
						success = false;
					}

					if (success)
					{
						result.Save(true);
						statistics.EmailExportSuccess++;
						monitor?.CheckImport(originalMessageId, e.OriginalSize, statistics, MessageType.Mail);
					}
				}
			}
			catch (ImportThreadException)
			{
				// Import-thread exceptions are rethrown so they can stop the run. Any other
				// failure is counted and saved against the item's result.
				throw;
			}
			catch (Exception ex)
			{
				statistics.EmailExportFailure++;
				ItemExporterBase.SaveItemError(result, originalMessageId, MessageType.Mail, ex, null);
			}
		}

		/// <summary>
		/// Changes addresses only when ModifyMessages is on. To, Cc and Bcc entries are edited in
		/// place, while From is replaced with a new Mailbox that holds the fixed values.
		/// </summary>
		private void ModifyMessageIfRequired(Independentsoft.Email.Mime.Message message)
		{
			if (!configuration.ModifyMessages)
				return;

			FixMailbox(configuration, message.To);
			FixMailbox(configuration, message.Cc);
			FixMailbox(configuration, message.Bcc);

			var mailbox = message.From;

			if (FixMailbox(configuration, ref mailbox))
				message.From = new Mailbox(mailbox.EmailAddress, mailbox.Name);
		}

		private void FixMailbox(Configuration configuration, IList<Mailbox> mailboxes)
		{
			foreach (var from in mailboxes)
			{
				var mailbox = from;
				if (FixMailbox(configuration, ref mailbox))
				{
					from.EmailAddress = mailbox.EmailAddress;
					from.Name = mailbox.Name;
				}
			}
		}

		/// <summary>
		/// Acts only on a non-empty address that fails validation and contains the marker string,
		/// found by its last case-insensitive match. The text from three characters past the
		/// marker's start is kept, stripped of spaces, angle brackets, quotes, '@' and '/', and
		/// combined with the import domain. For example, a kept tail of "'Jo Doe'" becomes "JoDoe".
		/// It returns true only when the address was rewritten.
		/// </summary>
		private static bool FixMailbox(Configuration configuration, ref Mailbox mailbox)
		{
			if (mailbox == null) return false;
			if (!StringUtil.IsValidEmail(mailbox.EmailAddress) && !string.IsNullOrWhiteSpace(mailbox.EmailAddress))
			{
				var emailAddress = mailbox.EmailAddress;
				var exIndex = emailAddress.LastIndexOf(G._(27241327), StringComparison.OrdinalIgnoreCase);
				if (exIndex != -1)
				{
					var fiexd = emailAddress.Substring(exIndex + 3);
					fiexd = fiexd.ReplaceAll(new[]
					{
						' ', '<', '>', '\'', '"', '@', '/'
					}, string.Empty);
					mailbox.EmailAddress = fiexd + G._(27242783) + configuration.ImportDomain;
					return true;
				}
			}

			return false;
		}

		private List<Common.ExtendedMapiProperty> ExtractExtendedAttributes(Item item)
		{
			var pl = new List<Common.ExtendedMapiProperty>();
			// Nothing is extracted unless the configuration lists properties. Only named
			// properties are considered, and each must match a configured entry on GUID
			// (case-insensitive), exact name and type string.
			if (configuration.PstExtendedMapiProperties.Count > 0)
				if (item.ExtendedProperties != null)
				{
					logger.Debug(G._(27241289), item.ExtendedProperties.Count);

					foreach (var eProp in item.ExtendedProperties)
						if (eProp.Tag is ExtendedPropertyName)
						{
							var propertyName = eProp.Tag.ToString();
							try
							{
								var propertyGuid = new Guid(eProp.Tag.Guid);
								propertyName = ((ExtendedPropertyName)eProp.Tag).Name;
								var name = configuration.PstExtendedMapiProperties.FirstOrDefault(p =>
									p.Guid.Equals(propertyGuid.ToString(), StringComparison.OrdinalIgnoreCase) &&
									p.Name.Equals(propertyName) &&
									p.Type.Equals(eProp.Tag.Type.ToString()));

								// Only the first property with a given GUID and name is kept, so
								// later duplicates on the item are ignored.
								if (name != null && !pl.Exists(p =>
									p.PropertyName.Guid.Equals(propertyGuid.ToString(), StringComparison.OrdinalIgnoreCase) &&
									p.PropertyName.Name.Equals(propertyName)))
								{
									var value = ExtractExtendedAttributesValue(eProp, eProp.Tag.Type);
									pl.Add(new mireza.Common.ExtendedMapiProperty
									{
										PropertyName = name,
										Value = value
									});
								}
							}
							catch (Exception ex)
							{
								// A property that throws while being read, for example because its
								// GUID cannot be parsed, is logged and skipped, and the rest are
								// still processed.
								logger.Debug(StringDecoder.Resolve(-315406099), propertyName, eProp.Tag.Type, ex.Message);
							}
						}
				}

			return pl;
		}

		/// <summary>
		/// Picks the getter that fits the property type. Binary, object and multi-value Unicode
		/// properties are read as strings. Types not listed return null, and the property is still
		/// added with a null value.
		/// </summary>
		private object ExtractExtendedAttributesValue(ExtendedProperty prop, PropertyType type)
		{
			switch (type)
			{
				case PropertyType.I2:
					return prop.GetShortValue();
				case PropertyType.I4:
					return prop.GetIntegerValue();
				case PropertyType.R4:
					return prop.GetFloatValue();
				case PropertyType.R8:
					return prop.GetDoubleValue();
				case PropertyType.String:
				case PropertyType.Unicode:
				case PropertyType.Binary:
				case PropertyType.Object:
				case PropertyType.MV_Unicode:
					return prop.GetStringValue();
				case PropertyType.Bool:
					return prop.GetBooleanValue();
				case PropertyType.I8:
					return prop.GetLongValue();
				case PropertyType.Currency:
				case PropertyType.Time:
					return prop.GetDateTimeValue();
			}

			return null;
		}
	}
}
