/*
 * Prepares a OneDrive or SharePoint source site for export. SetUp picks either the user's personal
 * site, resolved through the PersonalSpace user profile property, or the configured team site URL,
 * and stores it as _config.AuthenticateUrl. It then may cache that URL, verifies site collection
 * admin rights, creates the CSOM and REST clients, and loads users, groups and site lists.
 * ExportLibraryByTitle searches _libraryLists, so it depends on whatever has filled that list.
 * GetOneDriveStream clears the download path for small files before handing off to the base
 * reader.
 */
#pragma warning disable
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using global::Microsoft.SharePoint.Client;
using global::mireza.Common;
using global::mireza.Migration.Core;
using global::mireza.Migration.Core.EnvironmentScan.SharePoint;
using global::mireza.Migration.Core.OneDriveSharePoint;
using static global::mireza.Migration.Core.OneDriveSharePoint.Delegates;
using global::mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using global::mireza.Migration.SharePoint;
using global::mireza.Migration.SharePoint.Common;
using global::mireza.Migration.SharePoint.Exceptions;

internal class OneDriveExportReader : OneDriveServiceReader
{
	public OneDriveExportReader(Configuration configuration, ISharePointAdminService sps, string authenticationUserEmail, string adminUserName, string domainName, string requestUrl, string authUrl) : base(configuration, sps, authenticationUserEmail, adminUserName, domainName, null, true, requestUrl, authUrl)
	{
	}

	/// <summary>
	/// The admin check runs against _config.AuthenticateUrl; siteAddress only appears in the error
	/// message. _config must be set before this is called.
	/// </summary>
	public void VerifySiteCollectionAdmin(string siteAddress)
	{
		ReaderLog.Debug("LogUserPrivileges, AuthUrl : {0}", _config.AuthenticateUrl);
		try
		{
			var result = SharePointAdminService.IsSiteCollectionAdministrator(_config.AuthenticateUrl);

			ReaderLog.Debug("LogUserPrivileges, AuthenticateUrl.SdkPermission : {0}");

			if (!result)
			{
				throw new UnauthorizedAccessException($"User [{siteAddress}] is not administrator of this OneDriveSite [{_config.AuthenticateUrl}");
			}

		}
		catch (UnauthorizedAccessException)
		{
			// An UnauthorizedAccessException is rethrown without the warning log that other
			// exceptions get.
			throw;
		}
		catch (Exception ex)
		{
			ReaderLog.Warn(ex, "LogUserPrivileges : {0}", ex.Message);
			throw;
		}
	}

	/// <summary>
	/// Only Office365 and SharePoint2013 are accepted; any other export platform throws
	/// ArgumentException.
	/// </summary>
	public void SetUpPersonalSite(string requestUrl)
	{
		ReaderLog.Debug("SetMySiteUrl, MigrationPlatformExport : {0}",_configuration.MigrationPlatform);

		switch (_configuration.MigrationPlatform)
		{
			case MigrationPlatformExport.Office365:
			case MigrationPlatformExport.SharePoint2013:
				GetServerRelativeUrls(requestUrl);
				break;
			default:
				throw new ArgumentException("Invalid type MigrationPlatformApp.");
		}
	}

	/// <summary>
	/// Looks up the user's profile. A profile without a PersonalSpace entry returns silently and
	/// leaves AuthenticateUrl unchanged. An empty value or a bare "/personal/" means no personal
	/// site exists and throws.
	/// </summary>
	private void GetServerRelativeUrls(string requestUrl)
	{
		ReaderLog.Debug("GetServerRelativeUrls, _requestUrl :{0}, _config.SharePointUserId :{1}",requestUrl,_config.SharePointUserId);
		var personProperties = new OneDriveCsomClient(_configurationResolver).GetOneDrive(requestUrl, _config.SharePointUserId);

		if (personProperties != null)
		{
			if(!personProperties.UserProfileProperties.ContainsKey("PersonalSpace"))
			{
				return;
			}
			var serverRelativeUrl = personProperties.UserProfileProperties["PersonalSpace"];

			if (string.IsNullOrEmpty(serverRelativeUrl) || "/personal/".Equals(serverRelativeUrl))
			{
				ReaderLog.Warn("Invalid server relative url, user me-site not crated.");

				throw new CsomMySiteReaderException(_config.UserEmail + " OneDrive for Business account not found");

			}

			// The personal URL becomes the AuthenticateUrl that SetUp checks and that the admin
			// check uses.
			_config.ServerRelativeUrl = serverRelativeUrl;
			_config.AuthenticateUrl = personProperties.PersonalUrl;

			ReaderLog.Debug("GetServerRelativeUrls, ProfileProperties : {0}, PersonalSpace {1}",_config.ServerRelativeUrl, _config.AuthenticateUrl);
		}
		else
		{
			ReaderLog.Warn("Invalid user Id : {0}", _config.SharePointUserId);

			throw new SharePointMigrationException($"Token issued does not belong to the right tenant. Please ensure users read permissions on user profiles in {_serviceTargetUrl} and their MySite visibility setting is set to public. If not, adjust to public and wait 24 hours. !");
		}
	}

	public override Stream GetOneDriveStream(InternalDocument document, long startPosition, long requestSize, string downloadPath, int attempt = 0)
	{
		// Files with a known size from 1 byte up to just under 10485760 bytes get a null download
		// path. For example, a 5,000,000-byte file gets null, while a 0-byte or 20,000,000-byte
		// file keeps its path.
		if (document.FileSize > 0 && document.FileSize < 10485760L)
		{
			downloadPath = null;
		}

		return base.GetOneDriveStream(document, startPosition, requestSize, downloadPath, attempt);
	}

	public void ExportLibraryByTitle(string titleLibrary)
	{
		// Titles are compared case-insensitively under the current culture, and the first match
		// wins.
		var library = _libraryLists.FirstOrDefault(x => string.Equals(x.Title, titleLibrary, StringComparison.CurrentCultureIgnoreCase));
		
		if (library != null)
		{
			var args = new GetAllLibraryItemsArgs(_configuration, library.Id.ToString(), _serviceTargetUrl)
			{
				ListServerRelativeUrl = library.ServerRelativeUrl,
				TestRead = true,
				SharePointDocumentLibrary = new SharePointDocumentLibrary { Name = library.Title },
			};
			this.ProcessFilesFolders(args);
			return;
		}

		// When no library title matches, a general Exception names the configured team site URL.
		throw new Exception("Unable to locate library : " + titleLibrary  + ", confirm this library is available in site : "+_configuration.SharePointOnPremiseTeamSiteUrlExport);
	}

	public override void SetUp(bool isSitesMigration, IOneDriveConfig config, bool skipUsers = false)
	{
		_isSitesMigration = isSitesMigration;
		_config = config;

		// A non-sites migration resolves the personal site from the MySite export URL. A sites
		// migration needs a non-empty team site URL.
		if (!isSitesMigration)
		{
			SetUpPersonalSite(_configuration.SharePointOnPremiseMySiteUrlExport);
		}
		else
		{
			if (_configuration.SharePointOnPremiseTeamSiteUrlExport.Length == 0)
			{
				ReaderLog.Warn("SetupOneDriveServiceTeamSite, ConfigurationAccessor.SharePointHost.Length = 0; ");

				throw new SharePointOnPremiseExporterException("Team Site Url not set in Configuration. Aborting.");
			}

			var url = SetTeamSiteUrl(_configuration.SharePointOnPremiseTeamSiteUrlExport);

			ReaderLog.Debug("SetupOneDriveServiceTeamSite, _targetTenantUrl : {0}",url);

			_config.AuthenticateUrl = url;
		}

		// This can still be null when the profile had no PersonalSpace entry and _config had no
		// URL before, which leads to the exception below.
		if (_config.AuthenticateUrl != null)
		{
			// The URL is cached under the id "MySite" for both personal and team sites.
			if (_configuration.SharePointOnlineMigrationApi)
			{
				new InternalObjectCache(_configuration)
				{
					Value = _config.AuthenticateUrl,
					UserId = _userId,
					Id = "MySite",
				}.Save();
			}

			var resolver = new ConfigurationResolver(_configuration, true, true);

			// The admin check runs before any clients are created, so a failure stops SetUp with
			// nothing else initialised.
			VerifySiteCollectionAdmin(OneDriveHelper.SharePointUserId(_adminUserName, _domainName));

			_csom = new OneDriveCsomClient(resolver);
			_request = new OneDriveRestClient(resolver);

			// skipUsers only skips users and groups; site lists are always loaded.
			if (!skipUsers)
			{
				GetUsersAndGroups();
			}

			GetSiteLists();
		}
		else
		{
			throw new Exception("Unable to locate target url for export.");
		}
	}
}
