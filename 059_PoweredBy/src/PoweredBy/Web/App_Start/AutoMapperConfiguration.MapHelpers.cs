/*
 * Static helpers for the partial AutoMapper configuration that convert between web view models,
 * data-access entities and migration-core types. They turn comma-separated offset strings into
 * integer lists and back, build a UserConfiguration from a UserModel, flatten statistic entries
 * for display, pair import and export mail addresses by position, and translate protocols, URIs
 * and platform-version enums in both directions. The helpers hold no fields of their own, but
 * MapUserConfiguration writes a generated password back into the model it is given. Some enum
 * translations throw NotSupportedException for values they do not list, while others fall back to
 * a fixed default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AutoMapper;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.MigrationPreview;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Licenses;
using PoweredBy.DataAccess.Models.Organizations;
using PoweredBy.DataAccess.Models.Partners;
using PoweredBy.DataAccess.Models.Settings;
using PoweredBy.Domain.Models.Groups;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Domain.Utils.PoweredBy.Web.Utils;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models.Advances;
using PoweredBy.Web.Models.Configurations;
using PoweredBy.Web.Models.Licenses;
using PoweredBy.Web.Models.Organization;
using PoweredBy.Web.Models.ProfileFilters;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Provisionings;
using PoweredBy.Web.Models.SecureOptions;
using PoweredBy.Web.Models.MigrationProfile;
using PoweredBy.Domain.Models.Paginations;
using PoweredBy.Domain.Models.Providers;
using PoweredBy.Web.Models.Organizations;
using PoweredBy.Web.Models.Providers;
using PoweredBy.Web.Models.Users;

namespace PoweredBy.Web.App_Start
{
	public partial class AutoMapperConfiguration
	{
		#region Internals

		/// <summary>
		/// Null or empty input gives an empty list; otherwise each comma-separated piece goes
		/// through int.Parse, so "60,-120" becomes [60, -120], while a non-numeric piece or an
		/// empty one from a trailing comma such as "60," makes int.Parse throw.
		/// </summary>
		private static List<Int32> SplitOffsets(string offsetList)
		{
			if (string.IsNullOrEmpty(offsetList))
				return new List<Int32>();

			return offsetList.Split(',').Select(int.Parse).ToList();
		}

		/// <summary>
		/// Reverses SplitOffsets, except that a null or empty list yields null rather than an empty
		/// string; [60, -120] becomes "60,-120", and the null from an empty list becomes an empty
		/// list again when split.
		/// </summary>
		private static string JoinOffsets(List<Int32> offsetList)
		{
			if (offsetList == null || !offsetList.Any())
				return null;
			return string.Join(",", offsetList);
		}

		/// <summary>
		/// Reads only the Name, so a null argument throws; MapPlatform and MapProvider below
		/// rebuild these objects from a bare name.
		/// </summary>
		private static string MapName(HostedExchangePlatform hostedExchangePlatform)
		{
			return hostedExchangePlatform.Name;
		}

		private static string MapName(HostedExchangeProvider hostedExchangeProvider)
		{
			return hostedExchangeProvider.Name;
		}

		#endregion

		/// <summary>
		/// Field names change on the way across: Name becomes GivenName, Description becomes
		/// FamilyName, Drive becomes ProcessDocuments and Migrate becomes ProcessUser.
		/// </summary>
		public static UserConfiguration MapUserConfiguration(Configuration configuration, UserModel model)
		{
			// A mailbox export with no password gets one from PasswordGenerator.Generate(10), and
			// it is stored in the caller's model before copying, so the model and the
			// configuration end up with the same password.
			if (model.ExportType == UserType.Mailbox && string.IsNullOrEmpty(model.Password))
			{
				model.Password = PasswordGenerator.Generate(10);
			}

			UserConfiguration config = new UserConfiguration(configuration)
			{
				NodeId = model.InternalId,
				ExportObjectType = model.ExportType,
				ObjectType = model.ImportType,
				ExportName = model.ExportName,
				ImportName = model.ImportName,
				Password = model.Password,
				GivenName = model.Name,
				FamilyName = model.Description,
				DocumentsPath = model.DocumentsPath,
				ArchivePath = model.ArchivePath,
				ProcessCalendar = model.Calendar,
				ProcessContacts = model.Contacts,
				ProcessMail = model.Mail,
				ProcessSites = model.Sites,
				ProcessTasks = model.Tasks,
				ProcessDocuments = model.Drive,
				ProcessUser = model.Migrate,
				IsPriority = model.IsPriority,
				ProcessNotes = model.Notes,
				ObjectRef = model.ObjectRef,
				ImportObjectRef = model.ImportObjectRef,
				ProcessChannels = model.Channels
			};

			return config;
		}

		/// <summary>
		/// Null success and failure counts become 0. A null SizeImported is passed on as a null
		/// double, and any other value is converted to double and formatted with the argument 2.
		/// InternalUserId is derived from the same UserId through EncodeUtil.NormalizeInternalData.
		/// </summary>
		public static UserStatisticData MapUserStatisticsViewModel(UserStatisticEntry entry)
		{
			var data = new UserStatisticData()
			{
				UserId = entry.UserId,
				InternalUserId = EncodeUtil.NormalizeInternalData(entry.UserId),
				State = entry.State,
				Status = entry.Status,
				TotalExportFailure = entry.TotalExportFailure ?? 0,
				TotalImportFailure = entry.TotalImportFailure ?? 0,
				TotalExportSuccess = entry.TotalExportSuccess ?? 0,
				TotalImportSuccess = entry.TotalImportSuccess ?? 0,
				SlaveId = entry.SlaveId,
				SizeImported = StringUtil.StrFormatByteSizeCustom(entry.SizeImported == null ? (double?)null : entry.SizeImported.GetValueOrDefault(), 2),
				UserExportName = entry.UserExportName
			};

			return data;
		}

		/// <summary>
		/// Pairs addresses by index: Name is always the import address, and Value is the export
		/// address at the same index or, if there is none, the import address again. Import [a, b]
		/// with export [x] gives (a, x) and (b, b). importAddresses must not be null;
		/// exportAddresses may be null or shorter, and any export entries past the import count are
		/// dropped.
		/// </summary>
		private static List<NameValueStringPair>  MapMailConvertAddress(List<string> exportAddresses, List<string> importAddresses)
		{
			var convertersList = new List<NameValueStringPair>();
			for (var x = 0; x < importAddresses.Count; x++)
			{
				var name = importAddresses[x];
				var value = importAddresses[x];
				if (exportAddresses != null && exportAddresses.Count > x)
				{
					value = exportAddresses[x];
				}
				convertersList.Add(new NameValueStringPair { Name = name, Value = value });
			}
			return convertersList;
		}

		/// <summary>
		/// Reverses the pairing above. Each import address is kept unless the pair at the same
		/// index exists and has a non-empty Value, which then replaces it. The pairs' Name is
		/// ignored. Import [a, b] with pairs [(a, x), (b, "")] gives [x, b].
		/// </summary>
		private static List<string> MapMailConvertAddress(List<NameValueStringPair> exportAddresses, List<string> importAddresses)
		{
			var convertersList = new List<string>();
			for (var x = 0; x < importAddresses.Count; x++)
			{
				var value = importAddresses[x];
				if (exportAddresses != null && exportAddresses.Count > x && exportAddresses[x] != null && !string.IsNullOrEmpty(exportAddresses[x].Value))
				{
					value = exportAddresses[x].Value;
				}
				convertersList.Add(value);
			}

			return convertersList;
		}

		/// <summary>
		/// Only the https scheme maps to SSL; http and every other scheme map to Clear.
		/// </summary>
		private static ConnectionProtocol MapProtocol(Uri uri)
		{
			return uri.Scheme == Uri.UriSchemeHttps ? ConnectionProtocol.SSL : ConnectionProtocol.Clear;
		}

		/// <summary>
		/// Any protocol other than Clear maps to https, so http and https survive a round trip
		/// through MapProtocol.
		/// </summary>
		private static string MapScheme(ConnectionProtocol protocol)
		{
			return protocol != ConnectionProtocol.Clear ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
		}

		/// <summary>
		/// Keeps the host, the path unless it is just "/", and the query including its leading "?".
		/// Scheme and port are dropped, so a URI with host H, path /soap and query ?x=1 yields
		/// "H/soap?x=1".
		/// </summary>
		private static string MapToGroupWiseExportString(Uri endpoint)
		{
			return string.Format("{0}{1}{2}", endpoint.Host, endpoint.LocalPath == "/" ? string.Empty : endpoint.LocalPath, string.IsNullOrEmpty(endpoint.Query) ? string.Empty : endpoint.Query);
		}

		/// <summary>
		/// Exchange2016 maps to the Office365 export platform. Any version not listed throws
		/// NotSupportedException, whereas the reverse MapExportToExchangeVersion falls back to
		/// Exchange2010Sp2 instead.
		/// </summary>
		private static MigrationPlatformExport MapExportToMigrationPlatform(ExchangeVersion version)
		{
			switch (version)
			{
				case ExchangeVersion.Exchange2010:
					return MigrationPlatformExport.Exchange2010;
				case ExchangeVersion.Exchange2010Sp1:
					return MigrationPlatformExport.Exchange2010SP1;
				case ExchangeVersion.Exchange2010Sp2:
					return MigrationPlatformExport.Exchange2010SP2;
				case ExchangeVersion.Exchange2013:
					return MigrationPlatformExport.Exchange2013;
				case ExchangeVersion.Exchange2016:
					return MigrationPlatformExport.Office365;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The version argument is ignored, and the result is always the Imap export platform.
		/// </summary>
		private static MigrationPlatformExport MapImapExportToMigrationPlatform(ExchangeVersion version)
		{
			return MigrationPlatformExport.Imap;
		}

		/// <summary>
		/// GroupWise translation is strict in this direction and in the reverse
		/// MapExportToGroupWiseVersion: a value not listed throws NotSupportedException.
		/// </summary>
		private static MigrationPlatformExport MapExportToMigrationPlatform(GroupWiseVersion version)
		{
			switch (version)
			{
				case GroupWiseVersion.GroupWise656:
					return MigrationPlatformExport.GroupWise656;
				case GroupWiseVersion.GroupWise70:
					return MigrationPlatformExport.GroupWise70;
				case GroupWiseVersion.GroupWise80:
					return MigrationPlatformExport.GroupWise80;
				case GroupWiseVersion.GroupWise2014:
					return MigrationPlatformExport.GroupWise2014;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Office365 maps back to Exchange2016. Every other platform, including non-Exchange ones
		/// such as GroupWise or Imap, falls back to Exchange2010Sp2.
		/// </summary>
		private static ExchangeVersion MapExportToExchangeVersion(MigrationPlatformExport platform)
		{
			switch (platform)
			{
				case MigrationPlatformExport.Exchange2010:
					return ExchangeVersion.Exchange2010;
				case MigrationPlatformExport.Exchange2010SP1:
					return ExchangeVersion.Exchange2010Sp1;
				case MigrationPlatformExport.Exchange2010SP2:
					return ExchangeVersion.Exchange2010Sp2;
				case MigrationPlatformExport.Exchange2013:
					return ExchangeVersion.Exchange2013;
				case MigrationPlatformExport.Office365:
					return ExchangeVersion.Exchange2016;
				default:
					return ExchangeVersion.Exchange2010Sp2;
			}
		}

		private static HostedExchangeProvider MapProvider(string providerName)
		{
			return new HostedExchangeProvider { Name = providerName };
		}

		private static HostedExchangePlatform MapPlatform(string platformName)
		{
			return new HostedExchangePlatform { Name = platformName };
		}

		private static GroupWiseVersion MapExportToGroupWiseVersion(MigrationPlatformExport platform)
		{
			switch (platform)
			{
				case MigrationPlatformExport.GroupWise656:
					return GroupWiseVersion.GroupWise656;
				case MigrationPlatformExport.GroupWise70:
					return GroupWiseVersion.GroupWise70;
				case MigrationPlatformExport.GroupWise80:
					return GroupWiseVersion.GroupWise80;
				case MigrationPlatformExport.GroupWise2014:
					return GroupWiseVersion.GroupWise2014;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The import-side reverse mapping falls back to Exchange2010Sp1 for unlisted platforms,
		/// while MapImportToMigrationPlatform below falls back to Exchange2010SP2.
		/// </summary>
		private static ExchangeVersion MapImportToExchangeVersion(MigrationPlatformImport platform)
		{
			switch (platform)
			{
				case MigrationPlatformImport.Exchange2010:
					return ExchangeVersion.Exchange2010;
				case MigrationPlatformImport.Exchange2010SP1:
					return ExchangeVersion.Exchange2010Sp1;
				case MigrationPlatformImport.Exchange2010SP2:
					return ExchangeVersion.Exchange2010Sp2;
				case MigrationPlatformImport.Exchange2013:
					return ExchangeVersion.Exchange2013;
				case MigrationPlatformImport.Office365:
					return ExchangeVersion.Exchange2016;
				default:
					return ExchangeVersion.Exchange2010Sp1;
			}
		}

		private static MigrationPlatformImport MapImportToMigrationPlatform(ExchangeVersion version)
		{
			switch (version)
			{
				case ExchangeVersion.Exchange2010:
					return MigrationPlatformImport.Exchange2010;
				case ExchangeVersion.Exchange2010Sp1:
					return MigrationPlatformImport.Exchange2010SP1;
				case ExchangeVersion.Exchange2010Sp2:
					return MigrationPlatformImport.Exchange2010SP2;
				case ExchangeVersion.Exchange2013:
					return MigrationPlatformImport.Exchange2013;
				case ExchangeVersion.Exchange2016:
					return MigrationPlatformImport.Office365;
				default:
					return MigrationPlatformImport.Exchange2010SP2;
			}
		}

		/// <summary>
		/// Unlisted SharePoint versions fall back to SharePoint2016, and
		/// MapExportToSharePointVersion below does the same, so neither direction throws.
		/// </summary>
		private static MigrationPlatformExport MapSharepointToMigrationPlatform(SharePointVersion version)
		{
			switch (version)
			{
				case SharePointVersion.SharePoint2007:
					return MigrationPlatformExport.SharePoint2007;
				case SharePointVersion.SharePoint2010:
					return MigrationPlatformExport.SharePoint2010;
				case SharePointVersion.SharePoint2013:
					return MigrationPlatformExport.SharePoint2013;
				case SharePointVersion.SharePoint2016:
					return MigrationPlatformExport.SharePoint2016;
				default:
					return MigrationPlatformExport.SharePoint2016;
			}
		}

		private static SharePointVersion MapExportToSharePointVersion(MigrationPlatformExport platform)
		{
			switch (platform)
			{
				case MigrationPlatformExport.SharePoint2007:
					return SharePointVersion.SharePoint2007;
				case MigrationPlatformExport.SharePoint2010:
					return SharePointVersion.SharePoint2010;
				case MigrationPlatformExport.SharePoint2013:
					return SharePointVersion.SharePoint2013;
				case MigrationPlatformExport.SharePoint2016:
					return SharePointVersion.SharePoint2016;
				default:
					return SharePointVersion.SharePoint2016;
			}
		}

		/// <summary>
		/// Generic so that any UserModel subtype with a parameterless constructor can be filled.
		/// IdField goes to InternalId and Priority goes to IsPriority. SendEmailOnComplete is
		/// copied here, although MapUserConfiguration does not carry it into UserConfiguration.
		/// </summary>
		private static TUserModel MapMigrationItemToUser<TUserModel>(MigrationItem item) where TUserModel : UserModel, new()
		{
			var model = new TUserModel();
			model.Id = item.Id;
			model.InternalId = item.IdField;
			model.Name = item.Name;
			model.Notes = item.Notes;
			model.ArchivePath = item.ArchivePath;
			model.Calendar = item.Calendar;
			model.Contacts = item.Contacts;
			model.Description = item.Description;
			model.DocumentsPath = item.DocumentsPath;
			model.Drive = item.Drive;
			model.ExportName = item.ExportName;
			model.ExportType = item.ExportType;
			model.ImportName = item.ImportName;
			model.ImportType = item.ImportType;
			model.Mail = item.Mail;
			model.Migrate = item.Migrate;
			model.IsPriority = item.Priority;
			model.Password = item.Password;
			model.Sites = item.Sites;
			model.Tasks = item.Tasks;
			model.SendEmailOnComplete = item.SendEmailOnComplete;
			model.ObjectRef = item.ObjectRef;
			model.ImportObjectRef = item.ImportObjectRef;
			model.Channels = item.Channels;
			return model;
		}
	}
}
