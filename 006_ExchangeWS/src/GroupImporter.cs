/*
 * Imports one source group into a Microsoft 365 group through a Graph reader and writer built from
 * the configuration. ImportSystemGroup runs the main sequence. It caches tenant users and the
 * admin's owned objects, then finds, reuses or creates the target group or team, waiting on its
 * audit logs when it is new. It then adds members and owners, resolves the SharePoint URL, applies
 * team settings and channels for team mailboxes, and finally patches group properties.
 * ExportChannels fills channelIdMap, which ImportGroupDocuments reads later, so for team mailboxes
 * both calls must use the same instance and channels must be exported first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.O365Group;
using Microsoft.Graph;
using NLog;
using AuditLog = mireza.Migration.ExchangeWS.O365Group.AuditLog;
using Channel = Microsoft.Graph.Channel;
using GraphList = Microsoft.Graph.List;
using Group = Microsoft.Graph.Group;
using SharePointList = Microsoft.SharePoint.Client.List;
using Team = Microsoft.Graph.Team;
using TeamChannel = mireza.Migration.ExchangeWS.O365Group.Channel;

internal sealed class GroupImporter
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		private Configuration configuration;
		private string userDomainName;
		/// <summary>
		/// Reader used for lookups and for the user cache; most member and group-email checks in
		/// this class depend on its Users dictionary being filled by InitiateUsersCache.
		/// </summary>
		private IGraphServiceReader getO365GroupsService;
		/// <summary>
		/// Writer used for every create, update and membership call against the tenant.
		/// </summary>
		private IGraphServiceWriter patchO365GroupsService;
		private UserStatistics result;
		private UserConfiguration user;
		private string exportName;
		private string sharePointConnectionString;
		/// <summary>
		/// Maps a source channel id to the id of the matching channel in the target team; filled by
		/// ExportChannels and read by ImportGroupDocuments.
		/// </summary>
		private Dictionary<string, string> channelIdMap = new Dictionary<string, string>();
		/// <summary>
		/// Ids of objects owned by the admin account; matched against Guid.ToString() output
		/// (lowercase, hyphenated) with the set's default case-sensitive comparer to fill
		/// IsOwnedObject.
		/// </summary>
		private HashSet<string> groupOwnedObjectIds = new HashSet<string>();

		public GroupImporter(Configuration configuration, UserStatistics result, UserConfiguration user)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(result, nameof(result));
			ThrowIf.Argument.IsNull(user, nameof(user));
			this.configuration = configuration;
			this.result = result;
			this.user = user;		

			this.exportName = user.ImportName;
			this.userDomainName = configuration.ExchangeWsDomainName;
			// Reader and writer are built from the same init args, so both use the configured
			// Graph page size.
			IGraphServiceFactory factory = new GraphServiceFactory(configuration);
			GraphServiceInitArgs graphServiceInitArgs = new GraphServiceInitArgs(false, configuration.MicrosoftGraphPageSize);

			this.getO365GroupsService = factory.CreateServiceReader(graphServiceInitArgs);
			this.patchO365GroupsService = factory.CreateServiceWriter(graphServiceInitArgs);
		}

		/// <summary>
		/// Returns the target group with GroupId, SharePointUrl and any team data filled in; any
		/// failure is logged and rethrown to the caller.
		/// </summary>
		public InternalO365Group ImportSystemGroup(InternalSystemGroup group)
		{
			ThrowIf.Argument.IsNull(group, nameof(group));

			InternalO365Group internalO365Group = null;
			try
			{
				// Must run before GetOffice365GroupToExport and AddMembersToGroup, which both fail
				// or skip members when Users has no entry.
				this.getO365GroupsService.InitiateUsersCache(this.user.ImportName);

				// Owned objects are loaded only when the admin is in the user cache; otherwise
				// groupOwnedObjectIds stays empty and IsOwnedObject is false for every group.
				if (this.getO365GroupsService.Users != null
					&& this.getO365GroupsService.Users.ContainsKey(this.configuration.ExchangeWsAdminName))
				{
					try
					{
						this.groupOwnedObjectIds = this.getO365GroupsService.GetCachedUserOwnedObjects(
							this.getO365GroupsService.Users[this.configuration.ExchangeWsAdminName]);
					}
					catch (Exception exc)
					{
						// A failure here is only logged, so the import continues with an empty
						// owned-object set.
						GroupImporter.logger.Error(exc,
							$"ExportOffice365Group: ExportOffice365GroupObjects: Failed to access the owned objects audit logs of the admin {this.configuration.ExchangeWsAdminName}");
						
					}

				}

				GroupImporter.logger.Debug($"ExportOffice365Group: ExportOffice365GroupObjects: Started at {group.Name}");

				this.result.UpdateStatus("Migrating groups", MigrationState.Running);

				// Cooperative cancel point checked before any group is created or changed.
				if (Controller.Stop)
				{
					throw new Exception("Migration cancelled");
				}

				bool groupHadExportResult;
				bool groupAlreadyExists;
				internalO365Group = this.GetOffice365GroupToExport(group, out groupHadExportResult, out groupAlreadyExists);
				
				if (internalO365Group == null)
				{
					throw new Exception($"GetOffice365GroupToExport: Could not find an Office 365 group to export for {group.Name}");
				}

				// Needs the flags from GetOffice365GroupToExport to decide whether existing
				// memberships are fetched first.
				this.AddMembersToGroup(internalO365Group, groupHadExportResult, groupAlreadyExists);

				internalO365Group.SharePointUrl = this.getO365GroupsService.GetO365GroupSharePointUrl(internalO365Group.GroupId);
				// Without a SharePoint URL the later document and OneNote steps cannot run, so the
				// whole import fails here.
				if (String.IsNullOrEmpty(internalO365Group.SharePointUrl))
				{
					throw new Exception("GetOffice365GroupToExport: Could not find the SharePoint Url for the Office 365 group.");
				}

				this.sharePointConnectionString = internalO365Group.SharePointUrl;
				// RelativeOrAbsolute accepts almost any string; for a relative URI, reading Host
				// below would throw, so this branch relies on the URL being absolute.
				if (System.Uri.TryCreate(internalO365Group.SharePointUrl, UriKind.RelativeOrAbsolute,
					out Uri sharePointUri))
				{
					WebTransport webTransport = new WebTransport(this.configuration,
						internalO365Group.SharePointUrl, this.configuration.ExchangeWsAdminName,
						this.configuration.ExchangeWsAdminPassword, false, false,
						this.configuration.ExchangeWsDomainName);

					string oneNoteBookUrl = O365GroupHelper.GetOneNoteBookUrl(sharePointUri.Host, internalO365Group.GroupId);
					// The notebook URL is read as an admin and the text it returns is not used.
					webTransport.ReadText(oneNoteBookUrl, 0, false);
				}
				else
				{
					GroupImporter.logger.Debug($"Could not parse the sharepoint connection to retrieve the root site");
				}

				// Team settings and channels apply only to team mailboxes, and channels only when
				// the user entry asks for them.
				if (this.user.ObjectType == UserType.TeamEmailBox)
				{
					this.AddTeamMicrosoftTeam(internalO365Group);
					if (this.user.ProcessChannels)
					{
						this.ExportChannels(internalO365Group);
					}
				}
				// Two separate PATCH calls follow, one for mail settings and one for name and
				// description; each logs its own failure without stopping the other.
				this.UpdateTeamData(internalO365Group);
				this.UpdateTeamEgeData(internalO365Group);
			}
			catch (Exception exc)
			{
				GroupImporter.logger.Error(exc, "ExportOffice365GroupObjects: Failed on Exporting group");
				throw;
			}
			return internalO365Group;
		}

		#region team
		private void UpdateTeamEgeData(InternalO365Group internalO365Group)
		{
			Group office365Group = new Group()
			{
				DisplayName = internalO365Group.Name,
				Description = internalO365Group.Description
			};

			this.UpdateGroup(internalO365Group.GroupId, office365Group);
		}

		private void UpdateTeamData(InternalO365Group internalO365Group)
		{
			Group office365Group = new Group()
			{
				AutoSubscribeNewMembers = internalO365Group.AutoSubscribeNewMembers,
				AllowExternalSenders = internalO365Group.AllowExternalSenders
			};

			this.UpdateGroup(internalO365Group.GroupId, office365Group);
		}

		/// <summary>
		/// Uploads a conversation document and folder documents for a group. For team mailboxes it
		/// also posts a channel message pointing at the upload. Every exception, including argument
		/// checks, is caught and logged at the end, so callers never see a failure.
		/// </summary>
		public void ImportGroupDocuments(OneDriveMigrator oneDriveMigrator, DocumentImporter documentImporter, Guid groupId,
			Dictionary<string, object> props, List<string> displayNames)
		{
			try
			{
				ThrowIf.Argument.IsNull(documentImporter, nameof(documentImporter));
				ThrowIf.Argument.IsNull(oneDriveMigrator, nameof(oneDriveMigrator));
				ThrowIf.Argument.IsNull(props, nameof(props));
				ThrowIf.Argument.IsNull(displayNames, nameof(displayNames));

				String rootSiteUrl = String.Empty;
				String documentLibraryName = String.Empty;

				// Missing keys leave the values empty, which the IsEmpty checks after library
				// resolution then reject.
				if (props.ContainsKey("RootSiteUrl"))
				{
					rootSiteUrl = props["RootSiteUrl"].ToString();
				}
				if (props.ContainsKey("DocumentLibraryName"))
				{
					documentLibraryName = props["DocumentLibraryName"].ToString();
				}

				SharePointDocumentLibrary sharePointDocumentLibrary = null;

				// User and DocumentLibrary objects take their library from the migrator's site;
				// every other type uses the group's SharePoint lists found through Graph.
				if ((oneDriveMigrator != null && this.user.ObjectType == UserType.User)
					|| this.user.ObjectType == UserType.DocumentLibrary)
				{
					List<SharePointList> libraries = oneDriveMigrator.GetLibraries();
					if (this.user.ObjectType == UserType.User)
					{
						// Picks the first library with BaseTemplate 700, which the error text
						// treats as the personal document library.
						SharePointList library = libraries.FirstOrDefault(l => l.BaseTemplate == 700);
						if (library == null)
						{
							throw new Exception("AddTeamMessage: Could not find the personal document library");
						}

						sharePointDocumentLibrary = new SharePointDocumentLibrary()
						{
							Id = library.Id.ToString(),
							IsDefault = true,
							Name = library.Title,
							IsOffice365Group = true
						};
					}
					else
					{
						// For a document library object, the oldest library whose title equals the
						// user's GivenName wins; see ChannelExists.
						SharePointList library = libraries.OrderBy(l => l.Created).FirstOrDefault(this.ChannelExists);
						if (library == null)
						{
							throw new Exception($"AddTeamMessage: Could not find the document library {this.user.GivenName} on the site");
						}

						sharePointDocumentLibrary = new SharePointDocumentLibrary()
						{
							Id = library.Id.ToString(),
							IsDefault = true,
							Name = library.Title,
							IsOffice365Group = true
						};
					}
				}
				else
				{
					List<GraphList> groupLists = this.getO365GroupsService.GetO365GroupSharePointLists(groupId);
					if (groupLists != null && groupLists.Count > 0)
					{
						// Display names are compared without regard to case against the configured
						// library name; when no list matches, the library stays null and no error
						// is raised here.
						GraphList groupList = groupLists.FirstOrDefault(l =>
							this.configuration.Office365GroupDocumentLibraryName.Equals(l.DisplayName, StringComparison.OrdinalIgnoreCase));
						if (groupList != null)
						{
							sharePointDocumentLibrary = new SharePointDocumentLibrary()
							{
								Id = groupList.Id,
								IsDefault = true,
								Name = groupList.Name
							};
						}
					}
					else
					{
						string message = string.Format("AddTeamMessage: Could not find the document library {0} for the group {1}",
							this.configuration.Office365GroupDocumentLibraryName, groupId);
						GroupImporter.logger.Debug(message);
						throw new Exception(message);
					}
				}

				ThrowIf.Argument.IsEmpty(rootSiteUrl, nameof(rootSiteUrl));
				ThrowIf.Argument.IsEmpty(documentLibraryName, nameof(documentLibraryName));
				oneDriveMigrator.EnsureLibrary(sharePointDocumentLibrary);

				String userODataBindId = null;
				if (this.user.ObjectType == UserType.TeamEmailBox)
				{
					// The RootSiteUrl value is used as a source channel id; if ExportChannels did
					// not map it, the indexer throws KeyNotFoundException, which the outer catch
					// logs.
					userODataBindId = this.channelIdMap[rootSiteUrl];
				}

				// rootSiteUrl goes in the documentLibraryName position and documentLibraryName in
				// the approximateMessageId position.
				List<UploadedDocument> uploadedDocuments = this.AttachDocumentAndExportConversation(documentImporter, groupId,
					rootSiteUrl, documentLibraryName, displayNames, sharePointDocumentLibrary);

				// A message is posted only with a real group id and a mapped channel, so non-team
				// imports upload documents without posting.
				if (groupId != Guid.Empty && !String.IsNullOrEmpty(userODataBindId))
				{
					this.CreateTeamMessage(groupId, userODataBindId, uploadedDocuments);
				}
			}
			catch (Exception ex)
			{
				GroupImporter.logger.Error(ex,
					$"AddTeamMessage {ex.Message}");
			}
		}

		/// <summary>
		/// Posts one HTML message whose body is an attachment tag pointing at the uploaded
		/// document's URI. It does this only when exactly one document came back and it was newly
		/// uploaded; zero, several or an existing document post nothing.
		/// </summary>
		private void CreateTeamMessage(Guid groupId, String channelId, List<UploadedDocument> uploadedDocuments)
		{
			if (uploadedDocuments != null && uploadedDocuments.Count == 1)
			{
				if (!uploadedDocuments.First().IsExist)
				{
					GroupImporter.logger.Debug($"ExportOffice365Group: CreateTeamMessage: Creating a message.");
					ArchiveChannelMessage.Message message = new ArchiveChannelMessage.Message()
					{
						Body = new ArchiveChannelMessage.Body()
						{
							Content = $"<attachment href=\"{uploadedDocuments.FirstOrDefault().DocumentUri}\" />",
							ContentType = "html"
						}
					};
					this.patchO365GroupsService.CreateChannelMessage(groupId, channelId, message);

					GroupImporter.logger.Debug($"ExportOffice365Group: CreateTeamMessage: Created a message.");
				}
				else
				{
					GroupImporter.logger.Debug($"ExportOffice365Group: CreateTeamMessage: Uploaded document already exist.");
				}
			}
			else
			{
				GroupImporter.logger.Debug($"CreateTeamMessage: Not creating the channel message, no body or attachment found for exchange message");
			}
		}

		/// <summary>
		/// Creates missing target channels for a team by display name and records old-to-new id
		/// pairs in channelIdMap. Each channel's result is saved separately: 201 for one that
		/// already exists, 200 for a created one, 500 for a failure, and one failure does not stop
		/// the loop.
		/// </summary>
		private void ExportChannels(InternalO365Group internalO365Group)
		{
			if (internalO365Group == null)
			{
				throw new ArgumentNullException(nameof(internalO365Group));
			}

			if (internalO365Group.Team != null &&
				internalO365Group.Team.Channels != null &&
				internalO365Group.Team.Channels.Count > 0)
			{
				List<Channel> existingChannels = this.getO365GroupsService.GetChannels(internalO365Group.GroupId);
				// ToDictionary throws on two existing channels with the same display name, which
				// would abort the whole method rather than one channel.
				Dictionary<string, string> existingChannelDisplayNameIdMap =
					existingChannels?.ToDictionary(c => c.DisplayName, c => c.Id);

				foreach (TeamChannel channel in internalO365Group.Team.Channels)
				{
					try
					{
						string newChannelId = null;
						if (existingChannelDisplayNameIdMap.ContainsKey(channel.DisplayName))
						{
							newChannelId = existingChannelDisplayNameIdMap[channel.DisplayName];

							ItemResult.SaveOtherImportResult(this.configuration, this.result, channel.Id,
								this.exportName,
								$"Not creating channel {channel.DisplayName}: already exist", null, 201);
						}
						else if (!"General".Equals(channel.DisplayName,
							StringComparison.OrdinalIgnoreCase))
						{
							Channel newChannel = new Channel()
							{
								Description = channel.Description,
								DisplayName = channel.DisplayName
							};

							Channel createdChannel = this.patchO365GroupsService.CreateChannel(internalO365Group.GroupId, newChannel);
							// Adding the new channel keeps the map current for later source
							// channels with the same display name.
							existingChannelDisplayNameIdMap.Add(createdChannel.DisplayName, createdChannel.Id);

							newChannelId = createdChannel.Id;
							ItemResult.SaveOtherImportResult(this.configuration, this.result, channel.Id,
								this.exportName,
								$"Channel {channel.DisplayName}: created", null, 200);
						}

						if (!String.IsNullOrEmpty(newChannelId))
						{
							GroupImporter.logger.Debug($"ExportChannels: Map Old Id {channel.Id} to new Id {newChannelId}");
							// Add throws on a repeated source channel id; the catch below then
							// records that channel as a 500.
							this.channelIdMap.Add(channel.Id, newChannelId);
						}
					}
					catch (Exception ex)
					{
						ItemResult.SaveOtherImportResult(this.configuration, this.result, channel.Id,
							this.exportName,
							$"Creating channel: {channel.DisplayName}",
							ex, 500);
					}
				}
			}
		}

		/// <summary>
		/// Resolves the target group by the email built from the import name. Zero matches means
		/// create, one means reuse, and more than one is an error. groupAlreadyExists reports a
		/// match, and groupHadExportResult reports a history entry from an earlier run. Exactly one
		/// of the four branches below then records a skip or a creation, or throws.
		/// </summary>
		private InternalO365Group GetOffice365GroupToExport(InternalSystemGroup group, out bool groupHadExportResult, out bool groupAlreadyExists)
		{
			ThrowIf.Argument.IsNull(group, nameof(group));
			if (this.getO365GroupsService.Users == null)
			{
				throw new Exception($"O365GroupHelper.GetOffice365GroupToExport: Disabled - user caching is disabled");
			}

			// The group address comes from the import name and the configured domain; a cached
			// user with the same address blocks the import.
			string groupEmail = AsUserEmailHelper.ImportExportAsEmailAddress(this.exportName, this.userDomainName, false);

			if (this.getO365GroupsService.Users.ContainsKey(groupEmail))
			{
				throw new Exception($"O365GroupHelper.GetOffice365GroupToExport: Disabled {groupEmail} - users with the same email as groups are not allowed");
			}

			// A source object that already is an InternalO365Group is reused as is; otherwise only
			// the listed fields are copied, leaving team data and mail settings at their defaults.
			InternalO365Group internalO365Group = group as InternalO365Group ?? new InternalO365Group()
			{
				Description = group.Description,
				Email = group.Email,
				EmailPermission = group.EmailPermission,
				Id = group.Id,
				ImportId = group.ImportId,
				Members = group.Members,
				Name = group.Name
			};

			List<Group> existingGroups = this.getO365GroupsService.GetOffice365Groups(groupEmail, true);

			if (existingGroups == null)
			{
				throw new Exception($"GetOffice365GroupToExport: No response while getting groups by mail {groupEmail}");
			}

			if (existingGroups.Count > 1)
			{
				throw new Exception($"GetOffice365GroupToExport: Unexpected number of groups {existingGroups.Count} by mail {groupEmail}");
			}

			Group existingOffice365Group = existingGroups.FirstOrDefault();

			// The count test above caps the list at one, so this equals "a group was found".
			groupAlreadyExists = (existingOffice365Group != null && existingGroups.Count == 1);
			bool isMicrosoftTeam = (existingOffice365Group != null && groupAlreadyExists
				&& O365GroupHelper.IsMicrosoftTeam(existingOffice365Group.AdditionalData));

			if (groupAlreadyExists)
			{
				// An existing group whose id is not a GUID is treated as broken and aborts the
				// import.
				if (Guid.TryParse(existingOffice365Group.Id, out Guid updatedGroupId))
				{
					internalO365Group.GroupId = updatedGroupId;

					// Makes sure the admin is set up on the existing group before anything else
					// uses it.
					O365GroupHelper.CheckAddAdminOwnerMemberGroup(new CheckAddAdminOwnerMemberGroupArgs
					{
						IsExport = false,
						AdminEmail = this.configuration.ExchangeWsAdminName,
						GraphServiceReader = this.getO365GroupsService,
						GraphServiceWriter = this.patchO365GroupsService,
						GroupId = internalO365Group.GroupId,
						IsOwnedObject = this.groupOwnedObjectIds.Contains(internalO365Group.GroupId.ToString())
					});
				}
				else
				{
					throw new Exception(
						$"O365GroupHelper.GetOffice365GroupToExport: Group Id is missing from existing group {groupEmail}");
				}
			}

			string exportLogId = GroupHelper.GetGroupItemId(internalO365Group.ImportId,
				this.user.ExportObjectType.ToString());

			GroupImporter.logger.Debug($"GetOffice365GroupToExport: Getting the group {groupEmail} from history result");
			groupHadExportResult = MigrationHistoryManager.HadHistoryResult(this.configuration, this.exportName, exportLogId);

			// A history hit is recorded as a skipped object and counted as a group success, but
			// the members, SharePoint and team steps in ImportSystemGroup still run.
			if (groupHadExportResult)
			{
				GroupImporter.logger.Debug(
					$"GetOffice365GroupToExport: Group {groupEmail} was already processed on previous runs. We should stop the export process and return a valid export entry.");
				ItemResult.SaveGenericResult(this.result, new ItemResultImport(this.configuration, this.exportName), exportLogId, this.exportName,
					MessageType.SkipObjectType, "Skipped", null, 201);

				this.result.GroupImportSuccess++;
			}
			else if (groupAlreadyExists && this.user.ObjectType == UserType.GroupEmailBox)
			{
				ItemResultsHelper.ProcessResults(this.configuration, null, this.result, new[]
				{
					new BatchResult(exportLogId, 201, "Successful", null, null)
				}, MessageType.SkipObjectType, null, this.result.UserId, false, false);
			}
			else if (isMicrosoftTeam && this.user.ObjectType == UserType.TeamEmailBox)
			{
				ItemResultsHelper.ProcessResults(this.configuration, null, this.result, new[]
				{
					new BatchResult(exportLogId, 201, "Successful", null, null)
				}, MessageType.SkipObjectType, null, this.result.UserId, false, false);
			}
			else
			{
				// Reached when nothing exists yet, or when a team mailbox's group exists but is
				// not a team. In that second case only the team is created from the existing
				// group.
				if (this.configuration.CreateOffice365Group
					&& (this.user.ObjectType == UserType.GroupEmailBox || this.user.ObjectType == UserType.TeamEmailBox))
				{
					try
					{
						bool isCreatingTeam = (this.user.ObjectType == UserType.TeamEmailBox);

						GroupImporter.logger.Debug(
							$"GetOffice365GroupToExport: Creating Group {groupEmail} of type {UserType.TeamEmailBox}");
						if (!groupAlreadyExists)
						{
							this.patchO365GroupsService.CreateGroup(internalO365Group);
						}
						O365GroupHelper.CheckAddAdminOwnerMemberGroup(new CheckAddAdminOwnerMemberGroupArgs
						{
							IsExport = false,
							AdminEmail = this.configuration.ExchangeWsAdminName,
							GraphServiceReader = this.getO365GroupsService,
							GraphServiceWriter = this.patchO365GroupsService,
							GroupId = internalO365Group.GroupId,
							IsOwnedObject = this.groupOwnedObjectIds.Contains(internalO365Group.GroupId.ToString())
						});
						// CreateTeamFromGroup runs after the admin check, using GroupId as it
						// stands after CreateGroup.
						if (isCreatingTeam)
						{
							this.patchO365GroupsService.CreateTeamFromGroup(internalO365Group.GroupId);
						}

						ItemResult.SaveGroupImportResult(this.configuration, this.result, exportLogId,
							this.exportName,
							"Created", null, 200);
					}
					catch (Exception exc)
					{
						GroupImporter.logger.Error(exc,
							"GetOffice365GroupToExport: Got error while creating group or microsoft team");
						ItemResult.SaveGroupImportResult(this.configuration, this.result, exportLogId,
							this.exportName,
							"Failed", exc, 500);
						// The 500 result is saved before rethrowing, so the failure is recorded
						// even though ImportSystemGroup also logs and rethrows.
						throw;
					}
				}
				else
				{
					GroupImporter.logger.Warn($"GetOffice365GroupToExport: CreateOffice365Group is disabled: {this.configuration.CreateOffice365Group}");
					// Creation is needed here but disabled, or the object type is neither group
					// nor team mailbox, so the import cannot go on.
					throw new InvalidOperationException("Office 365 Group configuration is incorrect!");
				}
			}
			
			// Waits for readiness only when the group was just created for a group mailbox, or the
			// target was not yet a team for a team mailbox.
			if ((!groupAlreadyExists && this.user.ObjectType == UserType.GroupEmailBox) || (!isMicrosoftTeam && this.user.ObjectType == UserType.TeamEmailBox))
			{
				this.CheckOffice365GroupAuditLog(internalO365Group.GroupId);
			}

			return internalO365Group;
		}

		/// <summary>
		/// Polls the group's audit logs until it sees both an entry started by SharePoint and one
		/// started by Microsoft Exchange. Polling stops early when a refetch returns no values. It
		/// throws only when neither was ever seen; seeing just one ends the wait without error.
		/// </summary>
		private void CheckOffice365GroupAuditLog(Guid groupId)
		{
			AuditLog auditLogFeedOperations = this.getO365GroupsService.GetGroupAuditLogs(groupId);

			bool hasDashBorad = false;
			bool isMicrosoftTeam = false;
			// With no first response the method returns at once without waiting or throwing.
			if (auditLogFeedOperations != null)
			{
				string uploadProperties;
				Stopwatch checkTimer = new Stopwatch();
				checkTimer.Start();
				// Office365GroupTimeoutCheck is in milliseconds; with 300000 the loop allows about
				// five 60-second waits before the elapsed check ends it.
				while (checkTimer.Elapsed <
					   TimeSpan.FromMilliseconds(this.configuration
						   .Office365GroupTimeoutCheck))
				{
					if (auditLogFeedOperations != null && auditLogFeedOperations.Values != null && auditLogFeedOperations.Values.Count > 0)
					{
						foreach (AuditLog.Value auditLogValue in auditLogFeedOperations.Values)
						{
							if (auditLogValue.InitiatedBy != null
								&& auditLogValue.InitiatedBy.App != null)
							{
								if ("SharePoint".Equals(auditLogValue.InitiatedBy.App.DisplayName))
								{
									// Both flags stay set once found, so each refetch only has to
									// show what is still missing.
									hasDashBorad = true;
									GroupImporter.logger.Debug(
										$"CheckOffice365GroupAuditLog: Found Dashboard.");
								}

								if ("Microsoft Exchange".Equals(auditLogValue.InitiatedBy.App.DisplayName))
								{
									isMicrosoftTeam = true;
									GroupImporter.logger.Debug(
										"CheckOffice365GroupAuditLog: Found Exchange ready.");
								}
							}
						}

						if (hasDashBorad && isMicrosoftTeam)
						{
							break;
						}

						uploadProperties = String
							.Empty;
						if (!hasDashBorad && isMicrosoftTeam)
						{
							uploadProperties =
								"Waiting for the Dashboard";
						}
						else if (hasDashBorad && !isMicrosoftTeam)
						{
							uploadProperties =
								"Waiting for Exchange ready";
						}
						else
						{
							uploadProperties =
								"Group is not ready";
						}

						this.result.UpdateStatus(uploadProperties, MigrationState.Running);
					}
					else
					{
						this.result.UpdateStatus("Waiting for the Group to be ready", MigrationState.Running);
						GroupImporter.logger.Debug("GetOffice365GroupToExport: Getting the group audit logs");
					}

					if (!hasDashBorad || !isMicrosoftTeam)
					{
						// Blocks this thread for 60 seconds between polls.
						Thread.CurrentThread.Join(60000);
						auditLogFeedOperations = this.getO365GroupsService.GetGroupAuditLogs(groupId);
						if (auditLogFeedOperations == null || auditLogFeedOperations.Values == null)
						{
							GroupImporter.logger
								.Debug("GetOffice365GroupToExport: Not Found any group audit logs");
							break;
						}
					}

					GroupImporter.logger.Debug("GetOffice365GroupToExport: Dashboard is ready");
				}

				checkTimer.Stop();

				if (!hasDashBorad && !isMicrosoftTeam)
				{
					throw new Exception("SharePoint Document dashboard or Team group chat operation was not found");
				}
			}
		}

		/// <summary>
		/// Copies display name, description and the guest, member, messaging and fun settings from
		/// the source team onto the target team in one update. Sections whose source object is null
		/// are left unset. Errors are logged and swallowed, so ImportSystemGroup carries on to
		/// channels.
		/// </summary>
		private void AddTeamMicrosoftTeam(InternalO365Group group)
		{
			try
			{
				if (group != null && group.Team != null)
				{
					Team team = new Team()
					{
						AdditionalData = new Dictionary<string, object>
						{
							{"displayName", group.Team.DisplayName},
							{
								"description",
								group.Team.Description
							}
						}
					};

					if (group.Team.GuestSettings != null)
					{
						team.GuestSettings = new TeamGuestSettings()
						{
							AllowCreateUpdateChannels = group.Team.GuestSettings.AllowCreateUpdateChannels,
							AllowDeleteChannels = group.Team.GuestSettings.AllowDeleteChannels
						};
					}

					if (group.Team.MemberSettings != null)
					{
						team.MemberSettings = new TeamMemberSettings()
						{
							AllowAddRemoveApps = group.Team.MemberSettings.AllowAddRemoveApps,
							AllowCreateUpdateChannels = group.Team.MemberSettings.AllowCreateUpdateChannels,
							AllowCreateUpdateRemoveConnectors =
								group.Team.MemberSettings.AllowCreateUpdateRemoveConnectors,
							AllowCreateUpdateRemoveTabs = group.Team.MemberSettings.AllowCreateUpdateRemoveTabs,
							AllowDeleteChannels = group.Team.MemberSettings.AllowDeleteChannels
						};
					}

					if (group.Team.MessagingSettings != null)
					{
						team.MessagingSettings = new TeamMessagingSettings()
						{
							AllowChannelMentions = group.Team.MessagingSettings.AllowChannelMentions,
							AllowOwnerDeleteMessages = group.Team.MessagingSettings.AllowOwnerDeleteMessages,
							AllowTeamMentions = group.Team.MessagingSettings.AllowTeamMentions,
							AllowUserDeleteMessages = group.Team.MessagingSettings.AllowUserDeleteMessages,
							AllowUserEditMessages = group.Team.MessagingSettings.AllowUserEditMessages,
						};
					}

					if (group.Team.FunSettings != null)
					{
						// Enum.TryParse here is case-sensitive, so a rating such as "moderate"
						// also falls back to Strict.
						if (!Enum.TryParse(group.Team.FunSettings.GiphyContentRating, out GiphyRatingType giphyRatingType))
						{
							GroupImporter.logger.Debug($"AddTeamMicrosoftTeam: Could not convert {group.Team.FunSettings.GiphyContentRating} to type {nameof(GiphyRatingType)} using {nameof(GiphyRatingType.Strict)}.");
							giphyRatingType = GiphyRatingType.Strict;
						}
						team.FunSettings = new TeamFunSettings()
						{
							AllowCustomMemes = group.Team.FunSettings.AllowCustomMemes,
							AllowGiphy = group.Team.FunSettings.AllowGiphy,
							AllowStickersAndMemes = group.Team.FunSettings.AllowStickersAndMemes,
							GiphyContentRating = giphyRatingType,
						};
					}

					this.patchO365GroupsService.UpdateTeam(group.GroupId, team);
				}
			}
			catch (Exception exc)
			{
				GroupImporter.logger.Error(exc, $"AddTeamMicrosoftTeam: Could not update the team. Error {exc.Message}");
			}
		}

		#endregion


		#region shared


		/// <summary>
		/// Builds a conversation document from the display names and uploads it through a
		/// SharePoint exporter, then imports the folder's documents and returns them. Nothing is
		/// built for a null or empty name list. Errors are logged, and an empty or partial list is
		/// returned.
		/// </summary>
		private List<UploadedDocument> AttachDocumentAndExportConversation(DocumentImporter documentImporter, Guid userId, string documentLibraryName,
			string approximateMessageId, List<string> displayNames, SharePointDocumentLibrary sharePointDocumentLibrary)
		{
			byte[] conversationFileBytes = null;
			List<UploadedDocument> uploadedDocuments = new List<UploadedDocument>();
			if (displayNames != null && displayNames.Count > 0)
			{
				try
				{
					ItemResultExport resultExport = ItemExporterBase.GetItemResultExport(this.configuration,
						documentLibraryName, this.user.ImportName, MessageType.CreateConversationDocument);
					using (SharePointItemExporter exportItem = new SharePointItemExporter(this.configuration, this.user, documentLibraryName,
						MessageType.CreateConversationDocument, false))
					{
						InternalDocument document = Office365ConversationBuilder.CreateConversationDocument(
							this.configuration, this.exportName, documentLibraryName, approximateMessageId,
							null, null, sharePointDocumentLibrary);

						conversationFileBytes = Office365ConversationBuilder.CreateFile(this.configuration, this.result,
							documentLibraryName, approximateMessageId, displayNames,
							this.exportName);

						// With no file bytes the conversation document is not uploaded, but the
						// folder documents below are still imported.
						if (conversationFileBytes != null)
						{
							document.FileSize = conversationFileBytes.Length;
							document.FileBytes = conversationFileBytes;

							exportItem.ProcessInternalDocument(this.result, document, this.user);
							// The export result is saved only after a successful
							// ProcessInternalDocument call.
							resultExport.Save(true);
						}
					}

					// Runs after the exporter is disposed, so the folder import sees the finished
					// upload.
					uploadedDocuments = documentImporter.ImportFolderDocuments(this.result, documentLibraryName);
				}
				catch (Exception exc)
				{
					GroupImporter.logger.Error(exc,
						$"AttachDocumentAndExportConversation: Encountered a problem - UserId: {userId} ExportLogId: {documentLibraryName}, approximateEmailRef: {approximateMessageId}");
				}
				finally
				{
					conversationFileBytes = null;
				}
			}

			return uploadedDocuments;
		}

		/// <summary>
		/// Sends a partial group PATCH; a failure is logged and swallowed so later steps keep
		/// going.
		/// </summary>
		public void UpdateGroup(Guid groupId, Group updates)
		{
			try
			{
				this.patchO365GroupsService.UpdateGroup(groupId, updates);
			}
			catch (Exception exc)
			{
				GroupImporter.logger.Error(exc, $"O365GroupHelper.UpdateGroup: Could not update owner removed. Error {exc.Message}");
			}
		}

		/// <summary>
		/// Matches the library title to the user's GivenName exactly, with case, as the predicate
		/// for picking a document library.
		/// </summary>
		private bool ChannelExists(SharePointList library)
		{
			return library.Title == this.user.GivenName;
		}


		#endregion


		#region members

		/// <summary>
		/// Adds source members and owners to the target group, skipping any already present by
		/// comparing member keys. All results are sent in one batch at the end. Existing membership
		/// is fetched only when the group existed or had history and there are members to add.
		/// </summary>
		private void AddMembersToGroup(InternalO365Group group, bool groupHadExportResult, bool groupAlreadyExists)
		{
			List<InternalSystemGroupMember> membersMemberShip = new List<InternalSystemGroupMember>();
			bool hasMembers = group.Members != null && group.Members.Count > 0;
			if (groupAlreadyExists || groupHadExportResult)
			{
				GroupImporter.logger.Debug("AddGroupMembers: The group was already created");
				if (hasMembers)
				{
					GroupImporter.logger.Debug($"AddGroupMembers: Checking if members already exist for {group.GroupId} - {group.Name}");
					membersMemberShip = this.getO365GroupsService.GetGroupOwnerMembers(group.GroupId);
					GroupImporter.logger.Debug($"AddGroupMembers: Found {membersMemberShip.Count()} members for {group.GroupId} - {group.Name}");
				}
			}

			if (hasMembers)
			{
				GroupImporter.logger.Debug($"AddGroupMembers: Started adding user memberships for {group.Name} with {group.Members.Count} members.");
				this.result.UpdateStatus("Adding Membership", MigrationState.Running);

				List<BatchResult> batchResults = new List<BatchResult>();

				foreach (InternalSystemGroupMember internalSystemGroupMember in group.Members)
				{
					// Cancelling here throws before the batch is processed, so results gathered so
					// far in this call are not recorded.
					if (Controller.Stop)
					{
						throw new Exception("Migration cancelled");
					}

					// Cleanup entries for import are appended on every pass, so they count as
					// existing members in the key check and are passed to CheckRemoveAdmin.
					if (O365GroupHelper.PermissionsToRemove.Count > 0)
					{
						foreach (GroupCleanup groupCleanup in O365GroupHelper.PermissionsToRemove.Where(c => !c.IsExport))
						{
							foreach (string permission in groupCleanup.PermissionsAdded)
							{
								membersMemberShip.Add(new InternalSystemGroupMember()
								{
									MemberId = groupCleanup.Email,
									GroupId = group.GroupId.ToString(),
									MemberType = permission
								});
							}
						}
					}

					string sourceMemberId = internalSystemGroupMember.MemberId;

					// The domain is replaced before the key is built, so source and target keys
					// compare in the target domain.
					DomainReplacer.ReplaceDomainAddreses(ref sourceMemberId, DomainReplacementType.GroupMember,
						this.configuration, null);

					string exportLogId = GroupHelper.GetGroupMemberItemId(group.GroupId.ToString(), sourceMemberId,
						internalSystemGroupMember.MemberType,
						internalSystemGroupMember.MemberStatus, true);

					// Keys are compared without regard to case; a match means the member is
					// recorded as 201 "Member already exist" without any Graph call.
					if (!membersMemberShip.Any(existing => GroupHelper.GetGroupMemberItemId(group.GroupId.ToString(), existing.MemberId, existing.MemberType, existing.MemberStatus, true).Equals(exportLogId, StringComparison.OrdinalIgnoreCase)))
					{
						try
						{
							GroupImporter.logger.Debug($"AddGroupMembers: Adding member a {sourceMemberId} - {internalSystemGroupMember.MemberType}");

							string destinationMemberODataBindId = null;
							if (this.getO365GroupsService.Users.ContainsKey(sourceMemberId))
							{
								GroupImporter.logger.Debug($"AddGroupMembers: Here the user {sourceMemberId} exists");
								destinationMemberODataBindId = this.getO365GroupsService.Users[sourceMemberId];
								GroupImporter.logger.Debug($"AddGroupMembers: Here the user {sourceMemberId} does not exist ({destinationMemberODataBindId})");
							}

							if (!string.IsNullOrEmpty(destinationMemberODataBindId))
							{
								// Only "Member" and "Owner" (any case) cause a call; any other
								// type gets no call but is still recorded as 200 Created.
								if ("Member".Equals(internalSystemGroupMember.MemberType,
									StringComparison.OrdinalIgnoreCase))
								{
									this.patchO365GroupsService.AddGroupMember(destinationMemberODataBindId, group.GroupId, null);
								}
								else if ("Owner".Equals(internalSystemGroupMember.MemberType,
									StringComparison.OrdinalIgnoreCase))
								{
									this.patchO365GroupsService.AddGroupOwner(destinationMemberODataBindId, group.GroupId, null);
								}

								GroupImporter.logger.Debug($"AddGroupMembers: Added the member {sourceMemberId}");
								batchResults.Add(new BatchResult(exportLogId, 200, "Created", null,
									null));
							}
							else
							{
								// A member missing from the user cache is recorded as a 500
								// failure and not retried.
								batchResults.Add(new BatchResult(exportLogId, 500, "Failed",
									$"Member not found: {sourceMemberId}", null));
							}
						}
						catch (Exception exc)
						{
							GroupImporter.logger.Error(exc, $"AddGroupMembers: Got error while adding member");
							batchResults.Add(new BatchResult(exportLogId, 500, "Failed", exc.Message, null));
						}
					}
					else
					{
						GroupImporter.logger.Debug($"AddGroupMembers: Not adding member {sourceMemberId} - Status Member already exist");
						batchResults.Add(new BatchResult(exportLogId, 201, "Successful",
							"Member already exist", null));
					}

					// Runs after every member with the growing membership list, not once after the
					// loop.
					O365GroupHelper.CheckRemoveAdmin(false, group.GroupId, membersMemberShip);
				}

				// Results go in one batch under MessageType.MemberResult, and only when at least
				// one member was processed.
				if (batchResults.Count > 0)
				{
					ItemResultsHelper.ProcessResults(this.configuration, null, this.result, batchResults.ToArray(), MessageType.MemberResult,
						null, this.exportName, false, false);
				}
			}
		}

		#endregion

	}
