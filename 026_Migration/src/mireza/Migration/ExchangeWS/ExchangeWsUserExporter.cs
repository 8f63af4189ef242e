/*
 * Exports one source account from Exchange Web Services and related Microsoft 365 services into
 * the migration pipeline, and lists candidate accounts (mailboxes, rooms, public folders) for a
 * migration. ProcessAccount and ProcessAccountFailedItems follow the same order. Init first builds
 * the ExchangeService through the resolver, a OneDrive reader is optionally prepared, and an
 * ExchangeFolderScanner is rooted at the public folders, recoverable items or mailbox root. The
 * work then goes to the per-content exporters. Instance state carries over between steps: the
 * service set by Init, a lazily built CategoryManager, cached Teams and rules exporters, and the
 * visited set of document site URLs. _proceedPlatformMigration gates the Exchange item exports.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.ExchangeWS.Export;
using mireza.Migration.ExchangeWS.MailRules;
using mireza.Migration.ExchangeWS.ServiceResolver;
using mireza.Migration.Google;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group;
using mireza.Migration.SharePoint.O365Group.Service;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using FolderId = Independentsoft.Exchange.FolderId;
using PlatformHelper = mireza.Migration.Core.PlatformHelper;
using StandardFolder = Independentsoft.Exchange.StandardFolder;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using System.Threading.Tasks;

namespace mireza.Migration.ExchangeWS
{
	public class ExchangeWsUserExporter : UserExporterBase
	{
		/// <summary>
		/// Starts true, so code that runs before CheckProceedPlatformMigration treats Exchange
		/// items as enabled. ProcessAccount overwrites it from the user's settings at the start of
		/// each run.
		/// </summary>
		private bool _proceedPlatformMigration = true;

		/// <summary>
		/// Built once in the constructor. Each Init call asks it for a new ExchangeService using
		/// the arguments passed in.
		/// </summary>
		private readonly ExchangeServiceResolver _exchangeServiceResolver;
		/// <summary>
		/// Created lazily by whichever of mail, calendar, tasks, notes or failed-item retry runs
		/// first, using that call's user. The same instance is then handed to later exporters on
		/// this object.
		/// </summary>
		private CategoryManager _categoryManager;
		/// <summary>
		/// Created on demand by the first method that needs it. InitDocumentExporter,
		/// CreateOneDriveServiceReader, ExportDocuments and ProcessGroup each pass different
		/// ConfigurationResolver flags, so whichever runs first decides the settings for the rest.
		/// </summary>
		private IOneDriveSharePointObjectFactory _oneDriveSharePointObjectFactory;
		/// <summary>
		/// Assigned only in ProcessGroup. Planner, tab and channel-message exports return early
		/// while it is null. ExportDocuments prefers its team URL over ExportName when it is set.
		/// </summary>
		private IO365GroupsExporterHelper _o365GroupsExporterHelper;
		/// <summary>
		/// Site URLs whose documents were already exported, compared case-insensitively, so
		/// "Site/A" and "site/a" count as one. ExportDocuments adds to it and
		/// ServiceUrlAlreadyProcessed reads it.
		/// </summary>
		private readonly HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Set by InitDocumentExporter or lazily in ExportDocuments. It is reused across calls
		/// unless the migration has multiple sources.
		/// </summary>
		private IOneDriveServiceReader _oneDriveServiceReader;
		/// <summary>
		/// This field and the next hold exporters built on first use, with the statistics and user
		/// of that first call.
		/// </summary>
		private ITeamPlannerExporter _teamPlannerExporter;
		private ITeamChannelTabExporter _teamChannelTabExporter;
		/// <summary>
		/// Stays null when construction failed, so the next GetMailboxRulesExporter call tries
		/// again.
		/// </summary>
		private IExchangeMailboxRulesExporter _exchangeMailboxRulesExporter;
		/// <summary>
		/// Replaced on every Init call. Exporters created afterwards receive whichever instance is
		/// current when they are constructed.
		/// </summary>
		private ExchangeService _exchangeService;
		private ITeamMessageExporter _teamMessageExporter;

		static ExchangeWsUserExporter()
		{
			// Assigns the shared logger once, before any instance exists, so entries are tagged
			// with this type's full name.
			_logger = LogManager.GetLogger(typeof(ExchangeWsUserExporter).ToString());
		}

		public ExchangeWsUserExporter(Core.Configuration configuration) : base(configuration)
		{
			// Only wires up credentials and a connection tester. No connection is made until Init
			// is called.
			_exchangeServiceResolver = new ExchangeServiceResolver(configuration,
				new ConfigurationCredentials(configuration),
				new ConnectionTester());
		}

		internal ExchangeService GetExchangeService()
		{
			return _exchangeService;
		}

		internal void SetExchangeService(ExchangeService value)
		{
			_exchangeService = value;
		}

		protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
		{
			// Called first in ProcessAccount. False stops folder scanning and the Exchange item
			// exports, while documents, Teams content and other steps in ProcessUser still run.
			_proceedPlatformMigration = user.IsExchangeItemChecked(_configuration);
		}

		/// <summary>
		/// Must run before GetExchangeService is used. processSites is forwarded to the resolver,
		/// and the account flows pass CanMigrateGroup for it.
		/// </summary>
		public void Init(ExchangeServiceResolverArgs resolverArgs, bool processSites = false)
		{
			SetExchangeService(_exchangeServiceResolver.Initialize(resolverArgs, processSites));
		}

		public List<UserConfiguration> ListPublicFolders()
		{
			// Uses the public-folder credentials from the configuration. Init replaces any service
			// created earlier on this instance.
			var resolverArgs = ExchangeServiceResolverArgs.FromConfigurationForPublicFolderExport(_configuration);
			Init(resolverArgs);

			Folder publicFolderRoot = GetExchangeService().GetPublicFolderRoot();
			// A null parent makes the top-level folders use their bare display names.
			return ListFoldersRecursive(publicFolderRoot.FolderId, null);
		}

		/// <summary>
		/// Walks the folder tree depth-first and returns a flat list in which each parent comes
		/// before its descendants. Each level is fetched in pages of 1000, and ListFolders recurses
		/// into every child.
		/// </summary>
		internal List<UserConfiguration> ListFoldersRecursive(FolderId folderId,
			UserConfiguration parentUserConfiguration)
		{
			List<UserConfiguration> userConfigurationList = new List<UserConfiguration>();

			IndexedPageView indexedPageView = new IndexedPageView();
			indexedPageView.MaxEntriesReturned = 1000;
			IndexedPageView indexedView = indexedPageView;
			// AllProperties is requested so FolderClass and DisplayName are filled in for the type
			// and name logic in ListFolders.
			FolderShape folderShape = new FolderShape(ShapeType.AllProperties);
			FindFolderResponse findFolderResponse = ListFolders(folderId, parentUserConfiguration, ref userConfigurationList,
				indexedView, folderShape);

			// Each further page starts at the offset the server returned. For example, 2500
			// subfolders take three requests at offsets 0, 1000 and 2000, and the loop ends when
			// the response includes the last item.
			while (!findFolderResponse.IncludesLastItemInRange)
			{
				IndexedPageView indexedPageView1 = new IndexedPageView(findFolderResponse.IndexedPagingOffset);
				indexedPageView1.MaxEntriesReturned = 1000;
				indexedView = indexedPageView1;

				findFolderResponse = ListFolders(folderId, parentUserConfiguration, ref userConfigurationList, indexedView, folderShape);
			}

			return userConfigurationList;
		}

		/// <summary>
		/// Issues one FindFolder call and turns each returned folder into a UserConfiguration.
		/// Results are appended to the caller's list, and the response is returned so the caller
		/// can check paging.
		/// </summary>
		private FindFolderResponse ListFolders(FolderId folderId,
			UserConfiguration parentUserConfiguration,
			ref List<UserConfiguration> lstPublicFolders,
			PageView offset, FolderShape folderShape)
		{
			FindFolderResponse findFolderResponse = GetExchangeService().FindFolder(folderId, folderShape, offset);
			for (int i = 0; i < findFolderResponse.Folders.Count; i++)
			{
				Folder folder = findFolderResponse.Folders[i];
				// The default type depends on the import target: Google imports get
				// GoogleGroupMail, all others get Group.
				UserType userType = PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) ? UserType.GoogleGroupMail : UserType.Group;

				// This is to check it is a Calendar
				if (!string.IsNullOrEmpty(folder.FolderClass) && folder.FolderClass.Equals("IPF.Appointment"))
				{
					userType = UserType.Resource;
				}

				// ExportObjectType is Group for every entry, which later makes ProcessAccount scan
				// from the public folders root for these accounts.
				UserConfiguration userConfiguration = new UserConfiguration(_configuration) { ObjectType = userType, ExportObjectType = UserType.Group };

				if (parentUserConfiguration != null)
				{
					// Nested names are built from the parent's names. A parent "Sales" with child
					// "Orders" yields "Sales", then the separator, then "Orders", and a third
					// level appends again.
					userConfiguration.ExportName = parentUserConfiguration.ExportName + Constants.PUBLIC_FOLDER_SEPARATOR + folder.DisplayName;
					userConfiguration.ImportName = parentUserConfiguration.ImportName + Constants.PUBLIC_FOLDER_SEPARATOR + folder.DisplayName;
				}
				else
				{
					userConfiguration.ExportName = folder.DisplayName;
					userConfiguration.ImportName = folder.DisplayName;
				}

				// Only the mail-type entries are added, so Resource calendar folders are left out
				// of the list.
				if (userType.Equals(UserType.Group) || userType.Equals(UserType.GoogleGroupMail))
				{
					lstPublicFolders.Add(userConfiguration);
				}
				// Recursion runs for every folder, including calendar folders, so their subfolders
				// are still listed. Each folder costs at least one more FindFolder call.
				lstPublicFolders.AddRange(ListFoldersRecursive(folder.FolderId, userConfiguration));
			}
			return findFolderResponse;
		}

		/// <summary>
		/// Probes the connection by reading the Inbox. Only WebException is caught and rewrapped;
		/// any other exception propagates as it is.
		/// </summary>
		public void TestConnection()
		{
			try
			{
				//Try to access the mailbox inbox folder
				GetExchangeService().GetFolder(StandardFolder.Inbox);
			}
			catch (WebException ex)
			{
				StringBuilder errors = new StringBuilder();
				if (ex.Response != null)
				{
					if (ex.Response.Headers != null)
					{
						// Diagnostic header values are joined with ", ". The variable holding the
						// separator is empty on the first pass, so values a and b give "a, b".
						string[] headers = ex.Response.Headers.GetValues("X-Diagnostics-s");

						var retryAfterHeader = string.Empty;
						if (headers != null)
						{
							foreach (string header in headers)
							{
								errors.Append(retryAfterHeader);
								errors.Append(header);
								retryAfterHeader = ", ";
							}
						}
					}
					// Reads the whole error body. If it mentions invalid_client, a hint about the
					// OAuth2 setup is appended.
					using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
					{
						string exMessage = reader.ReadToEnd();

						if (!string.IsNullOrEmpty(exMessage)
							&& exMessage.Contains("invalid_client"))
						{
							errors.AppendLine();
							errors.Append(
								"Invalid client: It is possible that you setup the migration to use OAuth2 and it is not configured correctly. More info in https://wiki.example/app-only-authentication ");
						}
					}
				}
				// Always throws after a WebException, combining the original message with whatever
				// details were collected.
				throw new ExchangeWSExporterException(
					string.Format("Error testing credentials: {0}. {1} ", ex.Message, errors));

			}
		}

		/// <summary>
		/// Checks the private chat API by building a TeamMessageExporter for a throwaway User entry
		/// named after the configured test user, with fresh statistics and a new import monitor.
		/// </summary>
		public void TestPrivateChatsApiConnection(string defaultError)
		{
			try
			{
				// A null or empty defaultError is replaced with a fixed message, so the thrown
				// text is never blank.
				if (string.IsNullOrEmpty(defaultError))
				{
					defaultError = "Private Chat Migration Api was not initialized.";
				}

				var user = new UserConfiguration()
				{
					ObjectType = UserType.User,
					ExportName = _configuration.ExchangeWsTestUserName
				};

				TeamMessageExporter teamMessageExporter = new TeamMessageExporter(_configuration,
					new TeamMessageBuilder(), new ExchangeImportMonitor(_configuration),
					new UserStatistics(), user, false);

				teamMessageExporter.TestPrivateChatsApiConnection();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Private Chat Migration Api was not initialized.");
				// If the caught message is empty, only defaultError is used. Otherwise the result
				// is message + ". " + defaultError.
				throw new ExchangeWSExporterException(String.IsNullOrEmpty(ex.Message) ? defaultError : ex.Message+". "+defaultError);
			}
		}

		/// <summary>
		/// Lists every mailbox found through EWS as a ready-to-migrate UserConfiguration, marking
		/// room mailboxes as Resource.
		/// </summary>
		public List<UserConfiguration> GetUserConfigurations()
		{
			// Connects as "me" using the admin credentials and the test user's address, with the
			// domain applied by ImportExportAsEmailAddress.
			var resolverArgs = new ExchangeServiceResolverArgs
			{
				UserId = "me",
				AdminEmail = _configuration.ExchangeWsAdminNameExport,
				AdminPassword = _configuration.ExchangeWsAdminPasswordExport,
				UserEmail = _configuration.ExchangeWsTestUserNameExport.ImportExportAsEmailAddress(
					_configuration.ExchangeWsDomainNameExport),
				UserPassword = _configuration.ExchangeWsAdminPasswordExport,
				AuthenticationConfiguration = new AuthenticatedServiceConfiguration(_configuration, true)
			};
			Init(resolverArgs);

			List<Resolution> resolutions = GetExchangeService().GetMailboxeResolutions();
			// The room query runs before the null check below. The projection is re-enumerated for
			// each mailbox in the lookup further down.
			IEnumerable<string> lstRooms = GetExchangeService().GetRooms().Select(v=>v.EmailAddress);

			if (resolutions == null)
			{
				// Returns null rather than an empty list when no resolutions come back, so callers
				// must check for null.
				return null;
			}

			return resolutions.Select(v =>
			{
				// Extract email name part
				var emailAddress = v.Mailbox.EmailAddress;
				// Takes the local part before the first "@", so "name@domain" gives "name".
				var userAccountName = emailAddress.Substring(0, emailAddress.IndexOf("@", StringComparison.Ordinal));
				// An address that matches no room address, ignoring case, is a user. A match makes
				// the entry a Resource.
				var isUserId = !lstRooms.Any(v2 => v2.Equals(emailAddress, StringComparison.OrdinalIgnoreCase));

				// Every entry has all processing flags on and a generated 10-character password.
				// Given and family names fall back to the local part when the contact is missing
				// or the name is empty.
				return new UserConfiguration()
				{
					ExportName = emailAddress,
					ImportName = userAccountName,
					GivenName = String.IsNullOrEmpty(v.Contact?.GivenName) ? userAccountName : v.Contact.GivenName,
					FamilyName = String.IsNullOrEmpty(v.Contact?.Surname) ? userAccountName : v.Contact.Surname,
					ObjectType = isUserId ? UserType.User : UserType.Resource,
					ExportObjectType = isUserId ? UserType.User : UserType.Resource,
					ProcessMail = true,
					ProcessCalendar = true,
					ProcessContacts = true,
					ProcessDocuments = true,
					ProcessUser = true,
					Password = PasswordGenerator.Generate(10),
					ObjectRef = emailAddress
				};
			}).ToList();
		}

		public List<Mailbox> GetRooms()
		{
			var resolverArgs = new ExchangeServiceResolverArgs
			{
				UserId = "me",
				AdminEmail = _configuration.ExchangeWsAdminNameExport,
				AdminPassword = _configuration.ExchangeWsAdminPasswordExport,
				UserEmail = _configuration.ExchangeWsTestUserNameExport.ImportExportAsEmailAddress(
					_configuration.ExchangeWsDomainNameExport),
				UserPassword = _configuration.ExchangeWsAdminPasswordExport,
				AuthenticationConfiguration = new AuthenticatedServiceConfiguration(_configuration, true)
			};
			Init(resolverArgs);

			return GetExchangeService().GetRooms();
		}


		/// <summary>
		/// Same listing as GetUserConfigurations, but through Microsoft Graph. Users arrive in
		/// pages, each page is checked in parallel, and users without a mailbox are dropped. The
		/// order of the result depends on thread timing.
		/// </summary>
		public List<UserConfiguration> GetUserConfigurationsGraphService()
		{
			IGraphServiceReader graphService =
				new GraphServiceFactory().CreateServiceReader(
					new ConfigurationResolver(_configuration, true, false));

			IEnumerable<IEnumerable<Microsoft.Graph.Models.User>> users = graphService.GetAllUsers();

			List<string> lstGraphRooms = new List<string>();
			// Room lookup is optional. On failure a warning is logged and the list stays empty, so
			// every mailbox is then treated as a User.
			try
			{
				lstGraphRooms = graphService.GetRooms().Select(v=>v.EmailAddress).ToList();
			}
			catch (Exception ex)
			{
				_logger.Warn(ex,
					"It was not possible to retrieve rooms list. In case there are rooms in the organisation to migrate, set the Azure AD application to additional Microsoft Graph Application rights. ",new []{ex.Message});
			}
           
			List<UserConfiguration> lstUsers = new List<UserConfiguration>();
           
			foreach (IEnumerable<Microsoft.Graph.Models.User> usersGraph in users)
			{
				ParallelOptions parallelOptions = new ParallelOptions
				{
					MaxDegreeOfParallelism = 50
				};

				// Each iteration makes a mailbox check against the service. MaxDegreeOfParallelism
				// caps this at 50 concurrent checks per page, and pages are handled one after
				// another.
				Parallel.ForEach(usersGraph, parallelOptions, v =>
				{
					try
					{
						if (!graphService.HasUserGotMailBoxEnabled(v.Id, v.DisplayName))
						{
							return;
						}
						
						// Room membership is decided by comparing the UserPrincipalName with room
						// addresses, ignoring case.
						bool isUserId = !lstGraphRooms.Contains(v.UserPrincipalName, StringComparer.OrdinalIgnoreCase);

						// Room mailboxes are skipped when the import platform does not allow
						// resource migration.
						if (!PlatformHelper.IsResourceMigrationAllowed(_configuration
							    .MigrationPlatformImport) && !isUserId)
						{
							return;
						}
						
						// The import name is the local part of the UserPrincipalName.
						string userAccountName =
							StringUtil.GetEmailNamePart(v.UserPrincipalName);

						var userConfiguration = new UserConfiguration()
						{
							ExportName = v.UserPrincipalName,
							ImportName = userAccountName,
							GivenName = String.IsNullOrEmpty(v.GivenName)
								? userAccountName
								: v.GivenName,
							FamilyName = String.IsNullOrEmpty(v.Surname)
								? userAccountName
								: v.Surname,
							ObjectType = isUserId ? UserType.User : UserType.Resource,
							ExportObjectType = isUserId ? UserType.User : UserType.Resource,
							ProcessMail = true,
							ProcessCalendar = true,
							ProcessContacts = true,
							ProcessDocuments = true,
							ProcessUser = true,
							Password = PasswordGenerator.Generate(10),
							ObjectRef = v.UserPrincipalName
						};

						// List<T> is not thread-safe, so adds from parallel iterations are
						// serialised on the list itself.
						lock (lstUsers)
						{
							lstUsers.Add(userConfiguration);
						}
					}
					catch (Exception ex)
					{
						_logger.Warn(ex,$"User:{v.UserPrincipalName} exists, but mailbox is missing, if you set up your rights correctly. The reason for this may be that the user has no access to Microsoft 365. ID: {v.Id}.");
					}
				});
			}

			return lstUsers;
		}

		/// <summary>
		/// True only for public-folder document entries going to Google, cloud storage or
		/// SharePoint with documents enabled. When true, the Exchange item exports are skipped,
		/// documents are exported instead, and the value is passed to Init as processSites.
		/// </summary>
		private bool CanMigrateGroup(UserConfiguration user)
		{
			return (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
			        || _configuration.IsCloudStorageImport()
			        || _configuration.MigrationPlatformImport == MigrationPlatformImport.SharePoint
			        )
			       && user.ExportObjectType == UserType.PublicFolderDocument
			       && user.ProcessDocuments;
		}

		/// <summary>
		/// Same platform and documents test as CanMigrateGroup, but for Team and TeamChannel
		/// document entries. It feeds the group-or-chat flag of the OneDrive setup.
		/// </summary>
		private bool CanMigrateChats(UserConfiguration user)
		{
			return (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
			        || _configuration.IsCloudStorageImport()
			        || _configuration.MigrationPlatformImport == MigrationPlatformImport.SharePoint
			        )
			       && (user.ExportObjectType == UserType.TeamChannelDocument
			           || user.ExportObjectType == UserType.TeamDocument
			       )
			       && user.ProcessDocuments;
		}

		/// <summary>
		/// The order matters. CheckProceedPlatformMigration sets the flag read below, and Init must
		/// run before anything calls GetExchangeService, including the OneDrive setup and scanner
		/// construction.
		/// </summary>
		protected override void ProcessAccount(UserStatistics statistics)
		{
			CheckProceedPlatformMigration(_user, statistics);

			var resolverArgs = ExchangeServiceResolverArgs.FromConfigurationForUserExport(_configuration, _user);
			Init(resolverArgs, CanMigrateGroup(_user));

			// The OneDrive reader is prepared only when the source is Exchange and the entry is
			// eligible for a SharePoint or OneDrive export.
			if (_configuration.MigrationPlatform == MigrationPlatformExport.Exchange && CanExportUserToSharePoint())
			{
				InitDocumentExporter(_user, _user.ExportName, !CanExportChatMessages());
			}

			ExchangeFolderScanner folderScanner = null;
			// The scanner is created only when Exchange items are enabled, and the scan branches
			// below check the same flag.
			if (_proceedPlatformMigration)
			{
				statistics.Status = "BuildMessageMappings";
				folderScanner = new ExchangeFolderScanner(_configuration, GetExchangeService(), _user);
			}

			// Public-folder entries not in document mode scan from the public folders root and
			// export only mail. ProcessUser is not run for them.
			if (_user.ExportObjectType.Equals(UserType.Group) && _proceedPlatformMigration && !CanMigrateGroup(_user))
			{
				folderScanner.BeginExportScan(StandardFolder.PublicFoldersRoot);
				ExportPublicFolderMails(statistics, folderScanner);
			}
			else
			{
				if (!CanMigrateGroup(_user) && _proceedPlatformMigration)
				{
					// A recoverable-items source scans the deletions folder instead of the mailbox
					// root.
					folderScanner.BeginExportScan(_configuration.MigrationPlatform == MigrationPlatformExport.ExchangeRecoverableItems
						? StandardFolder.RecoverableItemsDeletions
						: StandardFolder.MailboxRoot);
				}

				// Runs even when no scan was started, so documents and Teams content can still
				// export for document-mode entries.
				ProcessUser(statistics, folderScanner);
			}
		}

		/// <summary>
		/// True for user, team, channel and public-folder document entries when either group
		/// document mode applies or documents are enabled.
		/// </summary>
		private bool CanExportUserToSharePoint()
		{
			return (_user.ExportObjectType == UserType.PublicFolderDocument ||
			        _user.ExportObjectType == UserType.TeamDocument ||
			        _user.ExportObjectType == UserType.TeamChannelDocument ||
			        _user.ExportObjectType == UserType.User)
			       && (CanMigrateGroup(_user) || _user.ProcessDocuments);
		}

		/// <summary>
		/// Completes a bare account name with the export domain, so "name" with domain "domain"
		/// gives "name@domain". A valid address is returned unchanged.
		/// </summary>
		private string GetEmailAddressFromUser(UserConfiguration user)
		{
			if (!StringUtil.IsValidEmail(user.ExportName))
			{
				return $"{user.ExportName}@{_configuration.ExchangeWsDomainNameExport}";
			}
			else return user.ExportName;

		}

		/// <summary>
		/// Builds a OneDrive reader for userIdExport and stores it in _oneDriveServiceReader, where
		/// ExportDocuments can reuse it. The factory is created here only if none exists yet.
		/// </summary>
		public void InitDocumentExporter(UserConfiguration user,string userIdExport, bool initialise = true)
		{
			_logger.Debug("Initializing");
			if (_oneDriveSharePointObjectFactory == null)
			{
				_oneDriveSharePointObjectFactory = new OneDriveSharePointObjectFactory(
					new ConfigurationResolver(_configuration, isExport: true));
			}
			ISharePointAdminService sharePointAdminService =
				_oneDriveSharePointObjectFactory.CreateOneDriveAdminService(false);

			_oneDriveServiceReader = new OneDriveServiceReader(_configuration,
				sharePointAdminService, _configuration.ExchangeWsAdminNameExport,
				_configuration.ExchangeWsAdminPasswordExport, _configuration.ExchangeWsDomainNameExport,
				OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainNameExport,
					_configuration.SharePointHybridExport,
					_configuration.SharePointAdminUrlExport),
				false, user.ImportName, userIdExport);

			IOneDriveConfig oneDriveConfig = _oneDriveSharePointObjectFactory.CreateOneDriveConfig(
				_configuration.ExchangeWsDomainNameExport,
				userIdExport, CanMigrateGroup(user) || CanMigrateChats(user));

			// The same group-or-chat flag is given to both the config and SetUp, so the two agree
			// on the kind of site.
			_oneDriveServiceReader.SetUp(CanMigrateGroup(user) || CanMigrateChats(user)
				, oneDriveConfig, false);
		}

		/// <summary>
		/// Same construction as InitDocumentExporter, but returns a new reader without storing it.
		/// ExportDocuments uses it for the main source in some cases and for each channel site.
		/// </summary>
		private IOneDriveServiceReader CreateOneDriveServiceReader(UserConfiguration user, string userIdExport)
		{
			_logger.Debug("Initializing");
			if (_oneDriveSharePointObjectFactory == null)
			{
				_oneDriveSharePointObjectFactory = new OneDriveSharePointObjectFactory(
					new ConfigurationResolver(_configuration, true, true));
			}
			ISharePointAdminService sharePointAdminService =
				_oneDriveSharePointObjectFactory.CreateOneDriveAdminService(false);

			OneDriveServiceReader oneDriveServiceReader = new OneDriveServiceReader(_configuration,
				sharePointAdminService, _configuration.ExchangeWsAdminNameExport,
				_configuration.ExchangeWsAdminPasswordExport, _configuration.ExchangeWsDomainNameExport,
				OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainNameExport,
					_configuration.SharePointHybridExport,
					_configuration.SharePointAdminUrlExport),
				false, user.ImportName, userIdExport);

			bool isGroupOrChat = CanMigrateGroup(user) || CanMigrateChats(user);
			IOneDriveConfig oneDriveConfig = _oneDriveSharePointObjectFactory.CreateOneDriveConfig(
				_configuration.ExchangeWsDomainNameExport, userIdExport, isGroupOrChat);

			oneDriveServiceReader.SetUp(isGroupOrChat, oneDriveConfig, false);
			return oneDriveServiceReader;
		}

		/// <summary>
		/// Exports the public-folder mail selected by the user's PublicFolderPaths. It uses only
		/// folders whose basic type is None or Mail, and only for the object types listed below.
		/// </summary>
		private void ExportPublicFolderMails(UserStatistics stats, ExchangeFolderScanner folderScanner)
		{
			if (_user.ProcessMail)
			{
				if (_user.ObjectType == UserType.User || _user.ObjectType == UserType.GoogleGroupMail ||
				    _user.ObjectType == UserType.TeamDocument ||
				    _user.ObjectType == UserType.TeamChannelDocument)
				{
					_logger.Info("Downloading Mail Folders");
					ExportMails(_user, stats, folderScanner,
						folderScanner.SelectFoldersByNameAndType(_user.PublicFolderPaths,
							new List<BasicFolderType> { BasicFolderType.None, BasicFolderType.Mail }));
				}
			}
		}

		/// <summary>
		/// Runs the per-content exports in a fixed order: settings, mail, contacts, calendar, tasks
		/// and notes, documents, channel messages, planner, private chats, tabs, mailbox rules,
		/// then the Google space group step.
		/// </summary>
		private void ProcessUser(UserStatistics stats, ExchangeFolderScanner folderScanner)
		{
			// User settings are exported only for plain users whose target is neither cloud
			// storage nor an O365 group.
			if (!CanMigrateGroup(_user) && _user.ExportObjectType == UserType.User &&
			    !_configuration.IsCloudStorageImport()
			    && _configuration.MigrationPlatformImport != MigrationPlatformImport.O365Group && _proceedPlatformMigration)
			{
				ExportUserRecord(_user, stats);
			}

			if (_user.ProcessMail && _proceedPlatformMigration)
			{
				if (_user.ObjectType == UserType.User || _user.ObjectType == UserType.GoogleGroupMail ||
				    _user.ObjectType == UserType.TeamDocument ||
				    _user.ObjectType == UserType.TeamChannelDocument)
				{
					if (!CanMigrateGroup(_user))
					{
						_logger.Info("Downloading Mail Folders");
						// Exports every mail folder the scanner found under the root chosen in
						// ProcessAccount.
						ExportMails(_user, stats, folderScanner, folderScanner.GetMailFolders());
					}
				}
			}

			if (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePoint && _user.IsGroupOrPublicFolder())
			{
				_logger.Info("Processing {user}.");
			}


			// This early return also skips every later step in this method, including documents,
			// Teams content and mailbox rules.
			if (_configuration.MigrationPlatformImport == MigrationPlatformImport.O365Group &&
			    _configuration.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.None)
			{
				_logger.Info("Skipping recoverable items as recoverable items migration is disabled.");
				return;
			}

			// Contacts are exported only for User entries.
			if (_user.ObjectType == UserType.User && !CanMigrateGroup(_user) && _proceedPlatformMigration)
			{
				ExportContacts(_user, stats, folderScanner);
			}

			if (!CanMigrateGroup(_user) && _proceedPlatformMigration)
			{
				// Calendars are exported for every type except the two group types, so Resource
				// entries such as rooms get their calendars.
				if (_user.ObjectType != UserType.GoogleGroupMail &&
				    _user.ObjectType != UserType.Group)
				{
					ExportCalendar(_user, stats, folderScanner);
				}

				// Tasks and notes are exported only for User entries.
				if (_user.ObjectType == UserType.User)
				{
					ExportTasks(_user, stats, folderScanner);
					ExportNotes(_user, stats, folderScanner);
				}
			}

			// Each following step has its own gate. Channel messages, planner and tabs return
			// early unless ProcessGroup has already set _o365GroupsExporterHelper on this
			// instance.
			if (CanExportDocuments())
			{
				ExportDocuments(_user, stats, null);
			}

			if (CanExportChannelMessages())
			{
				ExportChannelMessages(stats, _user);
			}

			if (_configuration.ExportTeamsPlanner)
			{
				ExportTeamPlanner(_user, stats);
			}

			if (CanExportPrivateChats())
			{
				ExportPrivateChats(stats, _user);
			}

			if (_configuration.ExportTeamChannelTabs)
			{
				ExportChannelTabs(_user, stats);
			}

			// Process Mailbox Rules and restrictions
			if (_configuration.ExportMailboxRules && 
			    _configuration.MigrationPlatform == MigrationPlatformExport.Exchange &&
			    _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
			{
				ProcessMailboxRules(_user, stats, folderScanner);
			}

			// The Google space group step runs last, after all content exports.
			if (_configuration.GoogleSpacesFinalizeImportModeMigration 
			    && _user.ObjectType == UserType.GoogleSpace)
			{
				ProcessGroup(stats);
			}
		}

		/// <summary>
		/// Built once from the first call's statistics and user. Later calls get the same exporter
		/// even when they pass different arguments.
		/// </summary>
		private ITeamMessageExporter GetTeamMessageExporter(UserStatistics statistics, UserConfiguration user)
		{
			if (_teamMessageExporter == null)
			{
				_teamMessageExporter = new TeamMessageExporter(_configuration,
					new TeamMessageBuilder(),
					_monitor,
					statistics,
					user,
					true);
			}

			return _teamMessageExporter;
		}

		/// <summary>
		/// Builds the rules exporter once, from a Graph user cache for the account and a name
		/// lookup of the scanner's mail folders. Any failure, including a missing scanner, is
		/// logged and null is returned.
		/// </summary>
		private IExchangeMailboxRulesExporter GetMailboxRulesExporter(UserConfiguration user, 
			ExchangeFolderScanner folderScanner)
		{
			if (_exchangeMailboxRulesExporter == null)
			{
				try
				{
					var o365GroupsFactory = new GraphServiceFactory();
					var graphServiceReader =
						o365GroupsFactory.CreateServiceReader(
							new ConfigurationResolver(_configuration, true, false));
					graphServiceReader.InitialiseUsersCache(_user.ImportName);
					
					// load exchange folder paths
					Dictionary<string, string> dExchangeFolders = MailRulesBuilder.FoldersToDictionary (folderScanner.GetMailFolders ());
					
					var mailRulesBuilder = new MailRulesBuilder(_configuration, user.ImportName, dExchangeFolders, graphServiceReader.AllUsers);
					_exchangeMailboxRulesExporter = new ExchangeMailboxRulesExporter(user.ImportName, 
						_configuration,
						GetExchangeService(), mailRulesBuilder, _monitor);
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "ExchangeMailboxRulesExporter could not be initialized");
				}
			}

			return _exchangeMailboxRulesExporter;
		}

		/// <summary>
		/// Private chats are exported only for User entries that have channels enabled, and only
		/// when chat messages are not excluded in the configuration.
		/// </summary>
		private bool CanExportPrivateChats()
		{
			return _user.ExportObjectType == UserType.User
			       && _user.ObjectType == UserType.User
			       && _user.ProcessChannels
			       && _configuration.ExportChannelMessageType != ExportChatMessage.Exclude;
		}

		/// <summary>
		/// Processes the mailbox rules.
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="statistics">Statistics.</param>
		/// <param name="folderScanner">Folder scanner.</param>
		private void ProcessMailboxRules(UserConfiguration user, UserStatistics statistics, ExchangeFolderScanner folderScanner)
		{
			// Returns without updating the status when mail is disabled.
			if (!user.ProcessMail)
			{
				return;
			}
			// get mail rules
			_logger.Trace("Processing Mailbox rules");
			statistics.UpdateStatus("Processing Mailbox rules", MigrationState.InProgress);

			IExchangeMailboxRulesExporter exchangeMailboxRulesExporter = GetMailboxRulesExporter(_user, folderScanner);

			// A null exporter means initialisation failed and was already logged, so rules are
			// silently skipped.
			if (exchangeMailboxRulesExporter != null)
			{
				exchangeMailboxRulesExporter.ProcessMailboxRules(statistics);
			}
		}

		/// <summary>
		/// Processes the private chat messages.
		/// </summary>
		/// <param name="stats">Stats.</param>
		/// <param name="user">User.</param>
		private void ExportPrivateChats(UserStatistics stats, UserConfiguration user)
		{
			// The plain chat messages are exported before the rehydration messages, both through
			// the same cached exporter.
			if (user.ProcessChannels)
			{
				stats.UpdateStatus("Processing Private Chat Messages",
					MigrationState.InProgress);

				GetTeamMessageExporter(stats, user).ExportPrivateChatMessages();
				GetTeamMessageExporter(stats, user).ExportPrivateChatRehydrationMessages();
			}
		}

		/// <summary>
		/// True only for team channel entries whose object type is not external, contact, group or
		/// resource.
		/// </summary>
		private bool CanExportChannelMessages()
		{
			return _user.ExportObjectType == UserType.TeamChannelDocument
			       && _user.ObjectType != UserType.ExternalEntity
			       && _user.ObjectType != UserType.GoogleContact
			       && _user.ObjectType != UserType.Group
			       && !(_user.ObjectType == UserType.Resource);
		}

		/// <summary>
		/// Documents come only from an Exchange source. After that check, either the user's own
		/// document rule or group document mode is enough.
		/// </summary>
		private bool CanExportDocuments()
		{
			if (_configuration.MigrationPlatform != MigrationPlatformExport.Exchange)
			{
				return false;
			}
			return _user.CanMigrateDocuments() || CanMigrateGroup(_user);
		}

		/// <summary>
		/// Notes are exported only when the import target is Exchange WS or cloud storage.
		/// </summary>
		private void ExportNotes(UserConfiguration user, UserStatistics stats, ExchangeFolderScanner folderScanner)
		{
			if (user.ProcessNotes)
			{
				if (_configuration.IsExchangeWsImport() || _configuration.IsCloudStorageImport())
				{
					stats.UpdateStatus("Processing Notes", MigrationState.InProgress);
					if (_categoryManager == null)
					{
						_categoryManager = new CategoryManager(GetExchangeService(), user);
						_categoryManager.Initialize();
					}
					_logger.Info("Downloading Notes");
					NoteExporter noteExporter = new NoteExporter(_configuration, GetExchangeService(), user, folderScanner, _categoryManager);
					noteExporter.ExportNotes(stats);
					_monitor?.ProcessNotes(stats);
				}
			}
		}

		/// <summary>
		/// The CategoryManager is initialised before the exporter is built because the exporter
		/// receives it. The monitor then processes the stored mail ids.
		/// </summary>
		internal void ExportMails(UserConfiguration user, UserStatistics stats, ExchangeFolderScanner folderScanner, List<ExchangeFolder> folders)
		{
			if (user.ProcessMail)
			{
				stats.UpdateStatus("Downloading Mail Folders", MigrationState.InProgress);
				if (_categoryManager == null)
				{
					_categoryManager = new CategoryManager(GetExchangeService(), user);
					_categoryManager.Initialize();
				}
				_logger.Info("Downloading Mail Items");
				ExchangeItemExporter itemExporter = new ExchangeItemExporter(_configuration, GetExchangeService(), folderScanner, user,
					_categoryManager, _monitor, GetFailedItemManager());
				itemExporter.ExportFolderItems(stats, folders);
				_monitor?.ProcessStoredIds(stats, MessageType.Mail);
			}
		}

		/// <summary>
		/// The out-of-office export needs a full address, so a bare ExportName gets the export
		/// domain appended. Signatures are exported afterwards.
		/// </summary>
		internal void ExportUserRecord(UserConfiguration user, UserStatistics stats)
		{
			stats.UpdateStatus("Processing User Settings", MigrationState.InProgress);
			_logger.Info("Downloading User Settings");
			UserSettingsExporter settingsExporter = new UserSettingsExporter(_configuration, GetExchangeService(), user);
			settingsExporter.ExportOutOfOffice(stats, GetEmailAddressFromUser(user));
			settingsExporter.ExportSignatures(stats);
			_monitor?.ProcessUserItems(stats);
		}

		/// <summary>
		/// Shares the lazily created CategoryManager with mail, tasks and notes.
		/// </summary>
		internal void ExportCalendar(UserConfiguration user, UserStatistics stats, ExchangeFolderScanner folderScanner)
		{
			if (user.ProcessCalendar)
			{
				stats.UpdateStatus("Processing Calendar", MigrationState.InProgress);
				if (_categoryManager == null)
				{
					_categoryManager = new CategoryManager(GetExchangeService(), user);
					_categoryManager.Initialize();
				}
				_logger.Info("Downloading Calendars");
				CalendarExporter calendarExporter = new CalendarExporter(_configuration, GetExchangeService(), user, folderScanner, _categoryManager);
				calendarExporter.ExportCalendars(stats);
				_monitor?.ProcessCalendar(stats);
			}
		}

		/// <summary>
		/// Contacts need no CategoryManager and are passed straight to ContactExporter.
		/// </summary>
		internal void ExportContacts(UserConfiguration user, UserStatistics stats, ExchangeFolderScanner folderScanner)
		{
			if (user.ProcessContacts)
			{
				stats.UpdateStatus("Processing Contacts", MigrationState.InProgress);
				_logger.Info("Downloading Contacts");
				ContactExporter contactExporter = new ContactExporter(_configuration, GetExchangeService(), user, folderScanner);
				contactExporter.ExportContacts(stats);
				_monitor?.ProcessContacts(stats, false);
			}
		}

		/// <summary>
		/// Same pattern as ExportCalendar: create or reuse the CategoryManager, export, then let
		/// the monitor process the results.
		/// </summary>
		internal void ExportTasks(UserConfiguration user, UserStatistics stats, ExchangeFolderScanner folderScanner)
		{
			if (user.ProcessTasks)
			{
				stats.UpdateStatus("Processing Tasks", MigrationState.InProgress);
				if (_categoryManager == null)
				{
					_categoryManager = new CategoryManager(GetExchangeService(), user);
					_categoryManager.Initialize();
				}
				_logger.Info("Downloading Tasks");
				TaskFolderExporter taskExporter = new TaskFolderExporter(_configuration, GetExchangeService(), user, folderScanner, _categoryManager);
				taskExporter.ExportTasks(stats);
				_monitor?.ProcessTasks(stats);
			}
		}

		/// <summary>
		/// Processes the user's documents.
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="statistics">Stats.</param>
		/// <param name="failedItems">Failed items to retry.</param>
		internal void ExportDocuments(UserConfiguration user,
			UserStatistics statistics,
			IEnumerable<FailedItemRetry> failedItems)
		{
			// Reads the flag from _user rather than the user parameter. The two are the same
			// object in the calls shown.
			if (!_user.ProcessDocuments)
			{
				_logger.Debug("Skipping documents in {method}.", nameof(ExportDocuments));
				return;
			}

			statistics.UpdateStatus("Processing Documents", MigrationState.InProgress);

			_logger.Info("Processing documents.");

			IOneDriveExporter exporter;
			IOneDriveServiceReader oneDriveServiceReader;
			IExportBatchManager exportBatchManager;
			IOneDriveExporter oneDriveExporter;

			// The team URL from the group helper wins when it is set. Otherwise the export name is
			// used as the source.
			var serviceUrl = string.IsNullOrEmpty(_o365GroupsExporterHelper?.UnifiedGroupMicrosoftTeamUrl) ? _user.ExportName : _o365GroupsExporterHelper?.UnifiedGroupMicrosoftTeamUrl;

			// The main drive pass covers user, team and channel entries and group document mode.
			// The channel pass below runs only for channel entries.
			if (_user.ExportObjectType == UserType.User
			    || _user.ExportObjectType == UserType.TeamDocument || user.ExportObjectType == UserType.TeamChannelDocument
			    || CanMigrateGroup(_user))
			{
				// The stored reader is reused across calls. A multiple-source migration gets a new
				// reader on every call so it points at the current source.
				if (_oneDriveServiceReader == null || PlatformHelper.IsMultipleSourceMigration(_configuration, _user))
				{
					_oneDriveServiceReader =
						CreateOneDriveServiceReader(_user, serviceUrl);
				}

				// Skips a source whose target URL was already exported. An empty URL never counts
				// as processed.
				if (!ServiceUrlAlreadyProcessed(_oneDriveServiceReader.ServiceTargetUrl))
				{
					if (_monitor == null)
					{
						throw new SharePointExporterException("Something went wrong I cannot continue.");
					}

					if (_oneDriveSharePointObjectFactory == null)
					{
						_oneDriveSharePointObjectFactory = new OneDriveSharePointObjectFactory(
							new ConfigurationResolver(_configuration, true, true));
					}

					// 262144000 is 250 × 1024 × 1024 bytes. The same arguments are used for the
					// channel batches below.
					exportBatchManager =
						_oneDriveSharePointObjectFactory.CreateExportBatchManager(_user, 262144000L, 250);
					oneDriveExporter = _oneDriveSharePointObjectFactory.CreateOneDriveExporter(_user, statistics,
						_oneDriveServiceReader, _monitor,
						exportBatchManager,
						GetFailedItemManager(), null, false);

					exporter = oneDriveExporter;
					if (exporter == null)
					{
						throw new SharePointExporterException("Something went wrong I cannot continue.");
					}

					// A run migration exports everything. Any other migration type retries
					// failedItems, which is null when called from ProcessUser.
					ProcessDocuments(failedItems, exporter);

					_monitor?.ProcessStoredIds(statistics,
						MessageType.Document);

					// Send Email to group owners, if google sharing links
					// file has sharing links
					if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) &&
					    _configuration.NotifySharingLinkMembers)
					{
						NotifySharingLinkMembers();
					}

					// The URL is marked only after the export returns, so an exception leaves it
					// unmarked and it is processed again on a later call.
					visited.Add(_oneDriveServiceReader.ServiceTargetUrl);
				}
			}

			// Entries other than team channels stop here after the main pass.
			if (user.ExportObjectType != UserType.TeamChannelDocument)
			{
				_logger.Debug("{type} not supported. {downloadItemsMethod} ",
					user.ExportObjectType, nameof(ExportDocuments));
				return;
			}

			// channel drives
			IEnumerable<InternalChannelFileSystemInfo> channelsInfo =
				ChannelFileSystemInfoHelper.GetChannelsFileSystemInfo(_configuration,
					_user.ImportName);

			foreach (InternalChannelFileSystemInfo channelInfo in channelsInfo)
			{
				if (channelInfo == null)
				{
					_logger.Debug("Skipping channel documents: {reason}",
						"No documents found, not creating OneDrive service reader.");
					continue;
				}

				// A private channel without a destination site is skipped, not treated as an
				// error.
				if (string.IsNullOrEmpty(channelInfo.DestinationWebUrl) && channelInfo.IsPrivate)
				{
					_logger.Debug("{downloadItemsMethod} Destination Private channels {channelId} has not OneDrive configured",
						"ExportChannelDocuments", channelInfo.Id);
					continue;
				}

				// An invalid source URL throws, which ends the loop for all remaining channels.
				if (!StringUtil.IsValidUrl(channelInfo.SourceWebUrl))
				{
					throw new SharePointExporterException($"Invalid sharepoint site: {channelInfo.SourceWebUrl}. " +
					                                      "Do the sharepoint has been setup?");
				}

				// Skips a channel whose source URL is already in visited.
				if (ServiceUrlAlreadyProcessed(channelInfo.SourceWebUrl))
				{
					continue;
				}

				oneDriveServiceReader = CreateOneDriveServiceReader(_user, channelInfo.SourceWebUrl);

				if (oneDriveServiceReader == null)
				{
					_logger.Debug("Skipping channel documents: {reason}",
						"No documents to process for channel.");
					continue;
				}

				statistics.UpdateStatus("Processing Documents", MigrationState.InProgress);

				// Built with the same limits as the main drive pass.
				exportBatchManager = _oneDriveSharePointObjectFactory.CreateExportBatchManager(_user, 262144000L, 250);

				if (exportBatchManager == null)
				{
					_logger.Debug("Skipping channel documents: {reason}",
						"No export batch manager to process for channel.");
					continue;
				}

				// Passes the channel's destination URL and privacy flag, which the main pass
				// leaves as null and false.
				oneDriveExporter = _oneDriveSharePointObjectFactory.CreateOneDriveExporter(_user, statistics,
					oneDriveServiceReader, _monitor, exportBatchManager,
					GetFailedItemManager(), channelInfo.DestinationWebUrl, channelInfo.IsPrivate);

				if (oneDriveExporter == null)
				{
					throw new SharePointExporterException("Something went wrong I cannot continue with the channel.");
				}

				ProcessDocuments(failedItems, oneDriveExporter);

				// update stats
				Dictionary<string, object> idPlusMetaData = new Dictionary<string, object>()
				{
					{ Constants.SITEURL, channelInfo.DestinationWebUrl } // the key ExchangeImportMonitor.CheckUpdateSharePointSite reads
				};

				_monitor?.ProcessStoredIds(statistics,
					MessageType.Document, idPlusMetaData);

				// Records the channel's destination URL as done after its documents were
				// processed.
				visited.Add(channelInfo.DestinationWebUrl);

				// Send Email to group owners, if google sharing links
				// file has sharing links
				if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) &&
				    _configuration.NotifySharingLinkMembers)
				{
					// Sends the sharing-link notices once per channel, after that channel's
					// documents.
					NotifySharingLinkMembers();
				}
			}
		}

		/// <summary>
		/// Chooses between a full export and a retry of the given failed items based only on the
		/// migration type.
		/// </summary>
		private void ProcessDocuments(IEnumerable<FailedItemRetry> failedItems, IOneDriveExporter exporter)
		{
			if (_configuration.MigrationType == MigrationType.RunMigration)
			{
				exporter.Process();
			}
			else
			{
				exporter.ProcessFailedItems(failedItems);
			}
		}

		internal void ExportTeamPlanner(UserConfiguration user, UserStatistics statistics)
		{
			// Checked again here because the method is internal and can be called outside
			// ProcessUser.
			if (!_configuration.ExportTeamsPlanner)
			{
				return;
			}

			statistics.UpdateStatus("Processing Team Plans", MigrationState.InProgress);

			// The status is updated even when the export is skipped for a missing monitor or group
			// helper.
			if (_monitor == null || _o365GroupsExporterHelper == null)
			{
				return;
			}

			GetPlannersExporter(statistics, user)
				.ExportTeamPlans(_o365GroupsExporterHelper.GroupId);
		}

		internal void ExportChannelTabs(UserConfiguration user, UserStatistics statistics)
		{
			if (!_configuration.ExportTeamChannelTabs)
			{
				return;
			}

			statistics.UpdateStatus("Processing Team Channel Tabs", MigrationState.InProgress);

			// Same guard as the planner export: without a monitor or group helper, nothing is
			// exported after the status update.
			if (_monitor == null || _o365GroupsExporterHelper == null)
			{
				return;
			}

			GetChannelTabsExporter(statistics, user)
				.ExportTeamChannelTabs(_o365GroupsExporterHelper.GroupId);
		}
		

		/// <summary>
		/// Null or empty URLs never count as processed, so they are always exported.
		/// </summary>
		private bool ServiceUrlAlreadyProcessed(string serviceTargetUrl)
		{
			return !string.IsNullOrEmpty(serviceTargetUrl) &&
			       visited.Contains(serviceTargetUrl);
		}

		/// <summary>
		/// Prepares the group helper and runs its group processing. It requires the Google
		/// authentication method and throws for any other.
		/// </summary>
		private void ProcessGroup(UserStatistics statistics)
		{
			ExchangeWSAuthenticationMethod eam = _configuration
				.ExchangeWsAuthenticationMethodExport;
			if (eam != ExchangeWSAuthenticationMethod.Google)
			{
				throw new ExchangeWSExporterException(
					string.Format("Unsopported authentication method to perform operation {0}. Please use:Google.", eam));
			}

			if (_oneDriveSharePointObjectFactory == null)
			{
				// The documents flag of the current user decides the resolver settings if the
				// factory is created here.
				_oneDriveSharePointObjectFactory = new OneDriveSharePointObjectFactory(
					new ConfigurationResolver(_configuration, true, _user.ProcessDocuments));
			}

			if (_o365GroupsExporterHelper == null)
			{
				// The helper is created once and then kept, so later planner, tab, channel-message
				// and document steps see its GroupId and team URL.
				_o365GroupsExporterHelper = _oneDriveSharePointObjectFactory.CreateO365GroupExporterHelper();
			}

			_o365GroupsExporterHelper.ProcessGroup(statistics, _user, _monitor);
		}

		private void ExportChannelMessages(UserStatistics statistics, UserConfiguration user)
		{
			statistics.UpdateStatus("Processing Channel Messages", MigrationState.InProgress);

			if (_monitor != null && _o365GroupsExporterHelper != null)
			{
				// Exports when chat messages are not excluded, or when either direct Teams
				// migration or Google Spaces initialise mode is set.
				if (_configuration.ExportChannelMessageType != ExportChatMessage.Exclude || _configuration.TeamsDirectMigration || _configuration.GoogleSpacesInitializeImportModeMigration)
				{
					// Only warns when document ids are not recorded or documents are disabled. The
					// messages are still exported.
					if (!_configuration.RecordDocumentIds || !user.ProcessDocuments)
					{
						string importName = _user.ExportName;
						_logger.Warn("Migrating messages from a migration session skipping group documents cannot set process documents to false during this session. Please perform this step as part of another migration session or manually upload group document/channel folder content on the target side. GombId: {importName}",importName);
					}
					GetTeamMessageExporter(statistics, user).ExportChannelMessages(
						_o365GroupsExporterHelper.GroupId);
				}
			}
		}

		/// <summary>
		/// Emails each person who shared Google files a list of the affected file titles and links,
		/// then clears the stored notifications for this user. Every exception is caught and
		/// logged, so the method never throws.
		/// </summary>
		private void NotifySharingLinkMembers()
		{
			try
			{
				if (!_configuration.NotifySharingLinkMembers)
				{
					return;
				}

				// Opens the notification store kept under the user's import name.
				var _dbAccess = DbAccessFactory.Create(_configuration
					, typeof(InternalSharingLinkNotification), _user.ImportName, false, false, false);

				List<InternalSharingLinkNotification> notifications =
					_dbAccess.GetObjects<InternalSharingLinkNotification>();

				if (notifications == null || !notifications.Any())
				{
					_logger.Trace("No sharing link notifications to send.");
					return;
				}

				var emailSender = new GoogleEmailSendService();

				var subject = "Share file(s) using Google Migration Tool";
				var template = "<p>Please be advised that since you are migrating to Microsoft 365 hyperlinks" +
				               " shared and pointing to Google Drive files and folders will not be accessible anymore." +
				               " You may want to share <strong>individual files</strong> and <strong>folders</strong> with " +
				               "<strong>individual users</strong> using their <strong>current Gmail</strong> email addresses <em>(as opposed " +
				               "to recipient Group names or lists. If the recipients are YOUR domain users, they should keep the same email addresses" +
				               " or aliases in Microsoft 365 so that the email addresses remain intact</em>). Please consider communicating this to <strong>all your users</strong>.</p><p>Google Migration Tool will share a list of files" +
				               " and recipient user email addresses that need this via email for your convenience." +
				               " Please note that you are welcome to utilize your preferred tool for reapplying" +
				               " sharing links. </p>" +
				               "<h5>Google Files or Folders. <br/>Please share these links with users wherever required, as the legacy Google links will not work anymore.</h5>" +
				               "{0}" +
				               "<p>Thank you<br/> Migration Team";

				// One email per sharing user, keyed by the sharer's address.
				var notificationGroups = notifications.GroupBy(i => i.SharingUserEmail);

				foreach (var notificationGroup in notificationGroups)
				{
					try
					{
						// Each file becomes a paragraph "- title: url", and paragraphs are joined
						// with ". ".
						var lines = string.Join(". ", notificationGroup.Distinct().Select(v=>"<p>- "+v.FileTitle+": "+v.FileUrl+"</p>"));
						var completebody = string.Format(template, lines);
						var email = new Chilkat.Email
						{
							Subject = subject
						};
						// The plain-text body is the same text with only the <p> and </p> tags
						// removed. Other tags stay in the text.
						email.SetTextBody(completebody.Replace("<p>",string.Empty).Replace("</p>",string.Empty), "text");
						email.SetHtmlBody("<p>" + completebody + "</p>");
						var receipant = notificationGroup.Key;
						email.AddTo(string.Empty, receipant);
						emailSender.SendEmail(_configuration, email);
					}
					catch (Exception exception)
					{
						// A failure for one recipient is logged and the loop continues with the
						// next sharer.
						_logger.Error(exception, "Notify Sharing Link Members to {user}. Details---", notificationGroup.Key);
					}
				}

				// Clears the store after the loop even if some sends failed, so those
				// notifications are not kept for another attempt.
				_dbAccess.Clear();
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "Notify Sharing Link Members. Details---");
			}
		}

		private bool CanExportChatMessages()
		{
			// A missing user counts as not a team entry.
			if (_user == null)
			{
				return false;
			}
			return (_user.ExportObjectType == UserType.TeamChannelDocument
			        || _user.ExportObjectType == UserType.TeamDocument);
		}

		/// <summary>
		/// Repeats the account setup of ProcessAccount, then retries failed mail and failed
		/// documents. It does not call CheckProceedPlatformMigration, so the flag keeps its
		/// previous value, which is true on a new instance.
		/// </summary>
		protected override void ProcessAccountFailedItems(UserStatistics statistics)
		{
			statistics.UpdateStatus("Processing Failed Items", MigrationState.InProgress);

			// Team entries run the group step first so the group helper exists before the document
			// retry uses its team URL.
			if (CanExportChatMessages())
			{
				ProcessGroup(statistics);
			}

			var resolverArgs = ExchangeServiceResolverArgs.FromConfigurationForUserExport(_configuration, _user);
			Init(resolverArgs, CanMigrateGroup(_user));

			if (_configuration.MigrationPlatform == MigrationPlatformExport.Exchange && CanExportUserToSharePoint())
			{
				InitDocumentExporter(_user, _user.ExportName, !CanExportChatMessages());
			}

			ExchangeFolderScanner folderScanner = null;
			if (_proceedPlatformMigration)
			{
				statistics.Status = "BuildMessageMappings";
				folderScanner = new ExchangeFolderScanner(_configuration, GetExchangeService(), _user);
			}

			if (_user.ExportObjectType.Equals(UserType.Group) && _proceedPlatformMigration && !CanMigrateGroup(_user))
			{
				folderScanner.BeginExportScan(StandardFolder.PublicFoldersRoot);
				// Public-folder entries export their selected mail folders here before the failed
				// mail retry.
				ExportPublicFolderMails(statistics, folderScanner);
			}
			else if (!CanMigrateGroup(_user) && _proceedPlatformMigration)
			{
				folderScanner.BeginExportScan(_configuration.MigrationPlatform == MigrationPlatformExport.ExchangeRecoverableItems
					? StandardFolder.RecoverableItemsDeletions
					: StandardFolder.MailboxRoot);
			}

			// Failed mail rows are looked up by import name, type and export name.
			IEnumerable<FailedItemRetry> failedItemKeys = this.GetFailedItemManager().GetFailedItems(_configuration,
				_user.ImportName, MessageType.Mail, _user.ExportName);
			if (failedItemKeys == null || !failedItemKeys.Any())
			{
				_logger.Debug("No failed mail items to process for {user}.", _user.ImportName);
			}
			else
			{
				ExportMailFromRows(statistics, failedItemKeys);
			}

			var failedDocumentKeys = this.GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName,
				MessageType.Document, _user.ExportName);
			// Returns when there are no failed documents, so the OneDrive retry is skipped.
			if (failedDocumentKeys == null || !failedDocumentKeys.Any())
			{
				_logger.Debug("No failed document items to process for {user}.", _user.ImportName);
				return;
			}

			ExportOneDrive(statistics, failedDocumentKeys);
		}

		/// <summary>
		/// Retries failed mail rows one by one with a single item exporter. It builds its own
		/// folder scanner on the same root rules as the account flow.
		/// </summary>
		private void ExportMailFromRows(UserStatistics statistics,
			IEnumerable<FailedItemRetry> failedItemKeyrows)
		{
			_logger.Info("Processing failed item mail ");
			ExchangeFolderScanner folderScanner = null;
			if (_proceedPlatformMigration)
			{
				statistics.Status = "BuildMessageMappings";
				folderScanner = new ExchangeFolderScanner(_configuration, GetExchangeService(), _user);
			}

			if (_user.ExportObjectType.Equals(UserType.Group) && _proceedPlatformMigration && !CanMigrateGroup(_user))
			{
				folderScanner.BeginExportScan(StandardFolder.PublicFoldersRoot);
			}
			else if (!CanMigrateGroup(_user) && _proceedPlatformMigration)
			{
				folderScanner.BeginExportScan(_configuration.MigrationPlatform == MigrationPlatformExport.ExchangeRecoverableItems
					? StandardFolder.RecoverableItemsDeletions
					: StandardFolder.MailboxRoot);
			}

			// The list of mail folders is what ExportMessageItemFromEWS uses to match each row's
			// parent folder id.
			List<ExchangeFolder> mailFolders = folderScanner.GetMailFolders();

			var itemExporter = new ExchangeItemExporter(_configuration, GetExchangeService(), folderScanner, _user,
				_categoryManager,
				_monitor,
				GetFailedItemManager());
			// A failing row is recorded as a mail export error: its failure count is incremented,
			// the row is attached to the result, and the loop moves on to the next row.
			statistics.Status = "ExchangeMail";
			foreach (var failedItemKey in failedItemKeyrows)
			{
				try
				{
					ExportMessageItemFromEWS(statistics, failedItemKey, itemExporter, mailFolders);
				}
				catch (Exception ex)
				{
					ItemResultExport itemResult = ItemExporterBase
						.GetItemResultExport(_configuration, failedItemKey.Id, _user.ImportName,
							MessageType.Mail);
					itemResult.Details = string.Format("Failed to retry the mail item.");
					statistics.EmailExportFailure++;
					itemResult.FailedItem = failedItemKey;
					ItemExporterBase.SaveItemError(itemResult,
						failedItemKey.Id,
						MessageType.Mail, ex);
				}
			}

			// Stored ids are processed once, after all rows have been tried.
			_monitor?.ProcessStoredIds(statistics, MessageType.Mail);
		}

		/// <summary>
		/// Retries one failed mail item. It needs both a source id and a parent folder id in the
		/// row, and it returns quietly when either is missing, the folder is unknown, or the
		/// message cannot be fetched.
		/// </summary>
		private void ExportMessageItemFromEWS(UserStatistics statistics, FailedItemRetry row, ExchangeItemExporter itemExporter, IEnumerable<ExchangeFolder> mailFolders)
		{
			if (!row.SourceIds.TryGetValue(Core.Constant.GRAPH_FAILEDITEMRETRY_SOURCE_ID_KEY, out string id))
			{
				_logger.Debug(Core.Constant.DEBUG_SKIPPING,
					Core.Constant.GRAPH_FAILEDITEMRETRY_SOURCE_ID_KEY);
				return;
			}

			if (!row.SourceIds.TryGetValue(Core.Constant.GRAPH_FAILEDITEMRETRY_SOURCE_PARENT_ID_KEY, out string folderIdEnc))
			{
				_logger.Debug(Core.Constant.DEBUG_SKIPPING,
					Core.Constant.GRAPH_FAILEDITEMRETRY_SOURCE_PARENT_ID_KEY);
				return;
			}

			_logger.Trace(Core.Constant.TRACE_GRAPH_RETRY, new object[4] { id, folderIdEnc, _user?.ImportName, _user?.ExportName });

			// The parent id must exactly match a scanned mail folder's id, including case.
			ExchangeFolder exchangeFolder = mailFolders.Where(f => f.FolderId.Id == folderIdEnc).FirstOrDefault();

			if (exchangeFolder == null)
			{
				_logger.Debug("Not export folder id for folder {folder} and skipping.", folderIdEnc);

				return;
			}

			Independentsoft.Exchange.Message message = GetExchangeService().GetMessage(new ItemId(id));

			if (message == null)
			{
				_logger.Debug("Message not found/invalid ewsid {id}", id);
				return;
			}

			// The item is exported only when mail is enabled. The CategoryManager is created first
			// if no earlier step made it.
			if (_user?.ProcessMail == true)
			{
				if (_categoryManager == null)
				{
					_categoryManager = new CategoryManager(GetExchangeService(), _user);
					_categoryManager.Initialize();
				}

				itemExporter.ExportItem(message, statistics, exchangeFolder);
			}
		}

		private void ExportOneDrive(UserStatistics statistics, IEnumerable<FailedItemRetry> failedItemKeyrows)
		{
			_logger.Info("Processing failed item OneDrive ");
			// Reuses ExportDocuments with the failed rows. ProcessDocuments then retries them when
			// the migration type is not RunMigration.
			ExportDocuments(_user, statistics, failedItemKeyrows);
		}

		/// <summary>
		/// Built once from the first call's statistics and user. The last argument always comes
		/// from _user.
		/// </summary>
		private ITeamPlannerExporter GetPlannersExporter(UserStatistics statistics, UserConfiguration user)
		{
			if (_teamPlannerExporter == null)
			{
				_teamPlannerExporter = new TeamPlannerExporter(_configuration,
					_monitor,
					statistics,
					user,
					_user.ImportName);
			}

			return _teamPlannerExporter;
		}

		/// <summary>
		/// Same caching as the planner exporter: later calls return the first instance whatever
		/// arguments they pass.
		/// </summary>
		private ITeamChannelTabExporter GetChannelTabsExporter(UserStatistics statistics, UserConfiguration user)
		{
			if (_teamChannelTabExporter == null)
			{
				_teamChannelTabExporter = new TeamChannelTabExporter(_configuration,
					_monitor,
					statistics,
					user,
					_user.ImportName);
			}

			return _teamChannelTabExporter;
		}
	}
}
