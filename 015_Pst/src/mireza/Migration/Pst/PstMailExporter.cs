/*
 * Exports the mail messages of a PST file into the migration pipeline. ProcessFolders must run
 * first: it walks the folder tree and fills folderInfo with the target name, source name and type
 * of each folder that PstMigrationHelper accepts. ProcessFolder then reads a folder's entries one
 * at a time and hands each item to ProcessItem, which drops items whose parent folder is not in
 * that map. ProcessItem converts the item to MIME and builds an export id. It skips duplicates,
 * out-of-range dates and already migrated ids, can repair addresses, and saves the message through
 * PstMail while updating the shared UserStatistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Email.Mime;
using Independentsoft.Pst;
namespace mireza.Migration.Pst
{
	public class PstMailExporter
	{
		private readonly UserConfiguration user;
		private readonly UserStatistics statistics;
		/// <summary>
		/// Export ids already seen in this run; ProcessItem skips a later item with the same id.
		/// </summary>
		private readonly HybridSet<string> exportIds;
		/// <summary>
		/// Maps each PST folder id to the FolderInfo of an accepted folder. ProcessFolders builds
		/// it and ProcessItem reads it, so it must exist before any item is processed.
		/// </summary>
		private Dictionary<long, FolderInfo> folderInfo;
		private readonly IImportMonitor monitor;
		private readonly Configuration config;

		public PstMailExporter(Configuration configuration, UserConfiguration user, UserStatistics statistics, IImportMonitor monitor)
		{
			config = configuration;
			this.user = user;
			this.statistics = statistics;
			exportIds = new HybridSet<string>(false);
			this.monitor = monitor;
		}

		private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("main");

		/// <summary>
		/// Fetches entries by index one at a time, so a single unreadable item is logged, recorded
		/// as a message error and skipped instead of failing the whole folder.
		/// </summary>
		private void ProcessFolder(Folder folder)
		{
			for (int i = 0; i < folder.ChildrenCount; i++)
			{
				IList<Item> items;
				try
				{
					items = folder.GetItems(i, i + 1);
				}
				catch (Exception ex)
				{
					logger.Warn(string.Format("Pst exception getting item #{0} : {1}.", i, ex.Message));
					ItemResult.SaveMessageError(config, statistics, user.ImportName, string.Format("There was an error getting PST message #{0}: {1}. Exporter we will try to resume processing the PST file at the next item.", i, ex.Message), ex);
					continue;
				}
				if (items != null)
				{
					for (int j = 0; j < items.Count; j++)
					{
						// Controller.Stop is checked before every item. Once it is set, the method
						// returns without reading or flushing further.
						if (!Controller.Stop)
						{
							if (items[j] != null)
							{
								ProcessItem(items[j]);
							}
						}
						else
						{
							return;
						}
					}
				}
				// Runs at indexes 0, 10, 20 and so on. An index whose fetch threw skips the flush
				// because of the continue above.
				if (i % 10 == 0)
				{
					MemoryUtils.FlushMemory(true);
				}
			}
		}

		/// <summary>
		/// Rebuilds folderInfo. The mailbox root becomes the Root entry and its subtree is added
		/// recursively. Then every other top-level folder is added as PersonalMail, together with
		/// its subtree.
		/// </summary>
		private void ProcessFolders(PstFile pstReader)
		{
			long rootFolderId = pstReader.MailboxRoot.Id;
			FolderInfo folderInfo = new FolderInfo()
			{
				Name = PstMigrationHelper.GetRootFolderName(config),
				SourceName = string.Empty,
				Type = PstFolderType.Root
			};
			this.folderInfo = new Dictionary<long, FolderInfo>
			{
				{ pstReader.MailboxRoot.Id, folderInfo }
			};
			ProcessChildFolders(pstReader.MailboxRoot, folderInfo, rootFolderId);
			// The mailbox root is skipped by id because its subtree was already added above.
			foreach (Folder folder in pstReader.Root.GetFolders(false))
			{
				if (folder.Id != rootFolderId)
				{
					// These folders keep their display name as both target and source name, while
					// their children get paths built by PstMigrationHelper.
					FolderInfo info = new FolderInfo()
					{
						Name = folder.DisplayName,
						SourceName = folder.DisplayName,
						Type = PstFolderType.PersonalMail
					};
					this.folderInfo.Add(folder.Id, info);
					ProcessChildFolders(folder, info, rootFolderId);
					continue;
				}
			}
		}

		/// <summary>
		/// Registers the accepted direct children of parent, then recurses into each one. A child
		/// must pass the container class check and AllowFolderMigration. A rejected folder is not
		/// registered and its subtree is never visited, so its items are ignored later.
		/// </summary>
		private void ProcessChildFolders(Folder parent, FolderInfo parentFolderInfo, long rootFolderId)
		{
			IList<Folder> childFolders = parent.GetFolders();
			List<Folder> validFolders = new List<Folder>(childFolders.Count);
			foreach (Folder childFolder in childFolders)
			{
				// A child with the mailbox root id is skipped, so the root's subtree is not walked
				// a second time from here.
				if (childFolder.Id != rootFolderId)
				{
					logger.Debug(string.Format("Folder [{0}] class [{1}] with [{2}] items.", childFolder.DisplayName, childFolder.ContainerClass, childFolder.ItemCount));
					if (PstMigrationHelper.FolderIsValid(config, FolderKeyResolver.ConvertToPstFolder(childFolder)))
					{
						string folderNameForSourceComparison = PstMigrationHelper.GetFolderNameForSourceComparison(config, FolderKeyResolver.ConvertToPstFolder(childFolder), parentFolderInfo);
						// Below the root the type is inherited from the parent; directly under the
						// root it is chosen by display name.
						PstFolderType folderType = PstMigrationHelper.GetFolderType(config, FolderKeyResolver.ConvertToPstFolder(childFolder), parentFolderInfo.Type);
						if (PstMigrationHelper.AllowFolderMigration(config, folderNameForSourceComparison, folderType, parentFolderInfo.Type))
						{
							FolderInfo value = new FolderInfo
							{
								Name = PstMigrationHelper.GetFolderNameForMigraton(config, FolderKeyResolver.ConvertToPstFolder(childFolder), parentFolderInfo),
								SourceName = folderNameForSourceComparison,
								Type = folderType
							};
							validFolders.Add(childFolder);
							folderInfo.Add(childFolder.Id, value);
						}
					}
				}
				else
				{
					continue;
				}
			}
			// Recursion starts after the whole sibling level is registered. Each child's
			// FolderInfo from the map becomes the parent info for its own children.
			foreach (Folder item in validFolders)
			{
				if (folderInfo.ContainsKey(item.Id))
				{
					FolderInfo childFolderInfo = folderInfo[item.Id];
					ProcessChildFolders(item, childFolderInfo, rootFolderId);
				}
			}
		}

		/// <summary>
		/// Filters run first, then the export id is fixed, then the dedupe, date range and history
		/// checks. Any failure other than ImportThreadException adds to EmailExportFailure and is
		/// saved as an item error.
		/// </summary>
		private void ProcessItem(Item msgItem)
		{
			logger.Debug("ProcessItem");
			if (msgItem.IsHidden)
			{
				logger.Debug("Ignoring hidden item");
				return;
			}
			if (msgItem.IsSystem)
			{
				logger.Debug("Ignoring system item");
				return;
			}
			if (!PstMigrationHelper.ItemIsValid(msgItem, config))
			{
				logger.Debug("Ignoring invalid item: " + (msgItem.MessageClass ?? "null"));
				return;
			}
			// Items in folders that ProcessFolders did not register, for example below a rejected
			// folder, are dropped here.
			if (!folderInfo.ContainsKey(msgItem.ParentId))
			{
				logger.Debug(string.Format("Ignoring item in unknown folder with id  [{0}].", msgItem.ParentId));
				return;
			}
			MemoryUtils.CheckMemoryAvailableToPerformOperation(config, logger, "item export");
			logger.Debug($"Processing pst embedded item [{msgItem.InternetMessageId}] Subject [{msgItem.Subject}].");
			// Placeholder id, so an error raised before the real export id is known is still saved
			// under a unique name.
			ItemResultExport ite = new ItemResultExport(config, user.ImportName)
			{
				Id = "Unknown-" + Guid.NewGuid().ToString() + ".txt"
			};
			string exportId = null;
			ite.UserId = user.ImportName;
			ite.DetailedType = MessageType.Email.ToString();
			try
			{
				string eml;
				Independentsoft.Msg.Message messageFile = msgItem.GetMessageFile();
				Independentsoft.Email.Mime.Message convertToMime = PstExtensions.PstConvertToMime(messageFile);
				convertToMime.MessageID = messageFile.InternetMessageId;
				ite.Details = $"Mail [{convertToMime.Date}] [{convertToMime.Subject}]";
				exportId = convertToMime.MessageID;
				// A message counts as a draft if it sits in a Draft-type folder, or if its MIME
				// date is DateTime.MinValue.
				bool isDraft = folderInfo[msgItem.ParentId].Type == PstFolderType.Draft || convertToMime.Date.Equals(DateTime.MinValue);
				if (exportId == null)
				{
					// A message without an id is exported only if ids may be generated for all
					// messages, or if it is a draft and drafts are allowed; otherwise it fails.
					if (config.PstAutoGenMissingMessageIds || (isDraft && config.PstAllowDrafts))
					{
						// The synthetic id is derived from the parent folder id, creation time and
						// subject, so the same message read again gets the same id.
						eml = $"<{StringUtil.MD5(msgItem.ParentId + "|" + messageFile.CreationTime.Ticks + "|" + convertToMime.Subject, true)}.pst>";
						logger.Debug("No message id found, generated synthetic value: " + eml);
						convertToMime.MessageID = eml;
						exportId = eml + "-" + user.ImportName;
					}
					else
					{
						ite.Id = "MissingId-" + Guid.NewGuid().ToString() + ".txt";
						// Caught by the general handler below, so it counts as a failure and is
						// saved under the MissingId name set just before.
						throw new PWriteException("Missing message id.");
					}
				}
				else if (config.PstAllowDuplicateMessages)
				{
					// Adding the parent folder id exports the same message once per folder, for
					// example <a@b>-42-user and <a@b>-57-user. Without this option both become
					// <a@b>-user and only the first is exported.
					exportId = exportId + "-" + msgItem.ParentId + "-" + user.ImportName;
				}
				else
				{
					exportId = exportId + "-" + user.ImportName;
				}
				logger.Debug("Item export id: " + exportId);
				ite.Id = exportId;
				// A repeated id is skipped silently, with no change to statistics.
				if (!exportIds.Add(exportId))
				{
					logger.Debug("Item export id: " + exportId + " duplicate ignoring.");
					return;
				}
				// Runs after the id is fixed and before the date filter, so a dateless draft is
				// filtered and stored by its creation time.
				if (config.PstAllowDrafts && convertToMime.Date.Equals(DateTime.MinValue))
				{
					convertToMime.Date = messageFile.CreationTime;
				}
				if (!MailFilter.CheckMailDateIsInRange(config, exportId, convertToMime.Subject, convertToMime.Date))
				{
					return;
				}
				// Ids already recorded in migration history are reported as already migrated
				// instead of being exported again.
				if (MigrationHistoryManager.HadHistoryResult(config, user.ImportName, exportId))
				{
					logger.Debug("Item id: " + exportId + " already exists.");
					ItemResult.SaveAlreadyMigratedResult(config, statistics, exportId, user.ImportName, MessageType.Email, true, true);
					return;
				}
				List<ExtendedMapiProperty> propertis = GetPropertis(msgItem);
				ModifyMessageAddresses(convertToMime);
				ite.Id = exportId;
				// If UpdateOriginalSize or Save returns false, result stays false. No exception is
				// thrown, so nothing is counted and no error is saved.
				bool result = true;
				// A null MessageFlags is treated as unread.
				bool isMessageRead = messageFile.MessageFlags != null && messageFile.MessageFlags.Contains(Independentsoft.Msg.MessageFlag.Read);
				using (PstMail pstMail = new PstMail(config, user, convertToMime, folderInfo[msgItem.ParentId], exportId, msgItem.Categories, isDraft, isMessageRead, msgItem.MessageClass))
				{
					pstMail.SetExtendedMapiProperties(propertis);
					if (pstMail.UpdateOriginalSize(statistics))
					{
						if (!pstMail.Save(statistics, true))
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
					if (result)
					{
						ite.Save(true);
						statistics.EmailExportSuccess++;
						if (monitor != null)
						{
							monitor.CheckImport(exportId, pstMail.OriginalSize, statistics, MessageType.Email);
						}
					}
				}
			}
			catch (ImportThreadException)
			{
				// Passed on to the caller instead of being recorded as a failure of this one item.
				throw;
			}
			catch (Exception e)
			{
				statistics.EmailExportFailure++;
				ItemExporterBase.SaveItemError(ite, user.ImportName, exportId, MessageType.Email, e);
			}
		}

		/// <summary>
		/// Runs only when ModifyMessages is set. To, Cc and Bcc entries are updated in place, while
		/// From is replaced by a new Mailbox built from the repaired address and name.
		/// </summary>
		private void ModifyMessageAddresses(Independentsoft.Email.Mime.Message message)
		{
			if (config.ModifyMessages)
			{
				ModifyAddresses(config, message.To);
				ModifyAddresses(config, message.Cc);
				ModifyAddresses(config, message.Bcc);
				Mailbox value = message.From;
				if (UpdateAddressIfNeeded(config, ref value))
				{
					message.From = new Mailbox(value.EmailAddress, value.Name);
				}
			}
		}

		/// <summary>
		/// Each mailbox is checked through a copy of its reference, and a repaired address and name
		/// are written back onto the list entry.
		/// </summary>
		private void ModifyAddresses(Configuration configuration, IList<Mailbox> mailboxes)
		{
			foreach (Mailbox item in mailboxes)
			{
				Mailbox mailbox = item;
				if (UpdateAddressIfNeeded(configuration, ref mailbox))
				{
					item.EmailAddress = mailbox.EmailAddress;
					item.Name = mailbox.Name;
				}
			}
		}

		/// <summary>
		/// Repairs only non-blank addresses that fail validation and contain ':'. Everything after
		/// the last ':' is kept, then spaces, &lt;&gt;'"@/ are stripped and the
		/// import domain is added. For example, "EX:/o=x/cn=jdoe" becomes "o=xcn=jdoe@domain".
		/// </summary>
		private static bool UpdateAddressIfNeeded(Configuration configuration, ref Mailbox mailbox)
		{
			// A missing mailbox, such as an absent From, is left unchanged.
			if (mailbox == null)
			{
				return false;
			}
			if (!StringUtil.IsValidEmail(mailbox.EmailAddress) && !string.IsNullOrWhiteSpace(mailbox.EmailAddress))
			{
				string address = mailbox.EmailAddress;
				int colonIndex = address.LastIndexOf(":", StringComparison.OrdinalIgnoreCase);
				if (colonIndex != -1)
				{
					string localPart = address.Substring(colonIndex + 1);
					localPart = StringExtensions.ReplaceAll(localPart, new char[7] { ' ', '<', '>', '\'', '"', '@', '/' }, string.Empty);
					// The display name is not touched; only the address changes.
					mailbox.EmailAddress = localPart + "@" + configuration.ImportDomain;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects the item's named extended properties that match an entry in
		/// PstExtendedMapiProperties. Nothing is read when that list is empty or the item has no
		/// extended properties.
		/// </summary>
		private List<ExtendedMapiProperty> GetPropertis(Item item)
		{
			List<ExtendedMapiProperty> properties = new List<ExtendedMapiProperty>();
			if (config.PstExtendedMapiProperties.Count > 0 && item.ExtendedProperties != null)
			{
				logger.Debug(string.Format("Item contains #{0} extended properties.", item.ExtendedProperties.Count));
				foreach (ExtendedProperty extendedProperty in item.ExtendedProperties)
				{
					// Only properties tagged by name are considered; other tags are skipped.
					if (extendedProperty.Tag is ExtendedPropertyName)
					{
						string name = ((ExtendedPropertyName)extendedProperty.Tag).ToString();
						try
						{
							// A GUID that does not parse throws here, and the catch below logs it
							// and skips only this property.
							Guid guid = new Guid(((ExtendedPropertyName)extendedProperty.Tag).Guid);
							name = ((ExtendedPropertyName)extendedProperty.Tag).Name;
							// A match needs the GUID to agree in Guid.ToString() form, ignoring
							// case, the name to agree exactly, and the type to agree with the
							// PropertyType enum name.
							ExtendedMapiPropertyName extendedMapiPropertyName = config.PstExtendedMapiProperties.FirstOrDefault((ExtendedMapiPropertyName p) => p.Guid.Equals(guid.ToString(), StringComparison.OrdinalIgnoreCase) && p.Name.Equals(name) && p.Type.Equals(extendedProperty.Tag.Type.ToString()));
							// If the same GUID and name appear twice on the item, only the first
							// one is kept.
							if (extendedMapiPropertyName != null && !properties.Exists((ExtendedMapiProperty p) => p.PropertyName.Guid.Equals(guid.ToString(), StringComparison.OrdinalIgnoreCase) && p.PropertyName.Name.Equals(name)))
							{
								properties.Add(new ExtendedMapiProperty
								{
									PropertyName = extendedMapiPropertyName,
									Value = GetValue(extendedProperty, extendedProperty.Tag.Type)
								});
							}
						}
						catch (Exception ex)
						{
							logger.Debug(string.Format("Error processing extended property {0} {1} {2}", name, extendedProperty.Tag.Type, ex.Message));
						}
					}
				}
			}
			return properties;
		}

		/// <summary>
		/// String, String8, Object and the multi-valued types are all read as strings. Unlisted
		/// types give null, and that null value is still stored.
		/// </summary>
		private object GetValue(ExtendedProperty extendedProperty, PropertyType type)
		{
			switch (type)
			{
			case PropertyType.Short:
				return extendedProperty.GetShortValue();
			case PropertyType.Int:
				return extendedProperty.GetIntegerValue();
			case PropertyType.Float:
				return extendedProperty.GetFloatValue();
			case PropertyType.Double:
				return extendedProperty.GetDoubleValue();
			case PropertyType.String:
			case PropertyType.String8:
			case PropertyType.Multiple:
			case PropertyType.MultipleString8:
			case PropertyType.Object:
				return extendedProperty.GetStringValue();
			case PropertyType.Boolean:
				return extendedProperty.GetBooleanValue();
			case PropertyType.Long:
				return extendedProperty.GetLongValue();
			case PropertyType.ApplicationTime:
			case PropertyType.Time:
				return extendedProperty.GetDateTimeValue();
			default:
				return null;
			}
		}
	}
}
