/*
 * Writes the HTML migration reports and turns the reporting-marked properties of Configuration
 * into sorted display rows. GenerateHtmlReports groups failed export and import results by user
 * into two dictionaries, writes one agency report for Full or Total, then writes one report per
 * user in parallel, with all writers sharing those dictionaries until they are cleared at the end.
 * ReportingLayoutHelper reads each property's ReportingLayoutAttribute by reflection, filters by
 * category, subcategory or platform attribute types, formats the value and sorts by Order. The two
 * platform methods return the type lists of the kind GetItems takes as its allowed attributes.
 */
using mireza.Common;
using mireza.Migration.Core;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace mireza.Migration.Report
{
	/// <summary>
	/// Full and Total produce the agency report; Total also suppresses every user report, while
	/// SingleIndividual and MultiIndividual write user reports only.
	/// </summary>
	public enum ReportType
	{
		Full,
		Total,

        SingleIndividual,
        MultiIndividual,
	}

	public partial class ReportGenerator
	{
		/// <summary>
		/// Resolves the resource folder once, next to the entry executable.
		/// Assembly.GetEntryAssembly() is null when the code is hosted (from unmanaged code, in a
		/// second application domain); the application's base folder stands in for it then.
		/// </summary>
		static ReportGenerator()
		{
			// With the executable in C:\app this yields "C:\app\ResourceFiles\", ending in a
			// separator so a file name can be appended directly; the BaseDirectory fallback ends
			// in a separator, which GetDirectoryName strips to give the same folder.
			ResourceFileLocation = string.Format("{0}{1}ResourceFiles{1}",
				Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? AppDomain.CurrentDomain.BaseDirectory), Path.DirectorySeparatorChar);
		}

		public static string ResourceFileLocation { get; private set; }

		public static string CoverImage { get { return "AgencyReportCover.png"; } }

		public static string StatusImageSuccess { get { return "status_success.png"; } }
		public static string StatusImageWarning { get { return "status_warning.png"; } }
		public static string StatusImageFailure { get { return "status_failure.png"; } }
        public static string StatusImageInfo { get { return "status_info.png"; } }

        /// <summary>
        /// The caller's userStatisticsList is emptied when reportType is Total, and both
        /// dictionaries built here are cleared before returning.
        /// </summary>
        public static void GenerateHtmlReports(Configuration configuration, string location, string domain, TotalStatistics totalStatistics,
			List<UserStatistics> userStatisticsList, List<ItemResultExport> exportResults, List<ItemResultImport> importResults, string averageExport, string averageImport,
			string runTime, string dateString, ReportType reportType)
		{
			Dictionary<string, List<ItemResultExport>> exportDictionary = new Dictionary<string, List<ItemResultExport>>();
			Dictionary<string, List<ItemResultImport>> importDictionary = new Dictionary<string, List<ItemResultImport>>();

			// Fills the two empty dictionaries, which are then handed unchanged to the agency
			// writer and to every user writer.
			UserResultGrouper.GroupFailedResultsByUser(userStatisticsList, exportResults, importResults, exportDictionary, importDictionary);

			if (reportType == ReportType.Full || reportType == ReportType.Total)
			{
				// Joined with the platform's separator (Mono writes a literal backslash into the name).
				using (ReportWriter agencyReport = new ReportWriter(Path.Combine(location, string.Format("{0}-agencyreport.html", dateString))))
				{
					agencyReport.WriteFullReport(configuration, domain, totalStatistics, userStatisticsList, exportDictionary, importDictionary,
						averageExport, averageImport, runTime, location, dateString, reportType);
				}
			}

            // Clearing the caller's list makes the parallel loop below write nothing and skips the
            // users folder, so a Total run yields only the agency report; the caller sees an empty
            // list afterwards.
            if (reportType == ReportType.Total)
            {
                userStatisticsList.Clear();
            }

			// Created once, before the writers start, because each parallel writer opens its file
			// inside this folder.
			if (userStatisticsList.Count > 0) Directory.CreateDirectory(Path.Combine(location, "users")); // the user reports' folder
			// Up to 50 user reports are written at once, each writer owning its own file; ForEach
			// returns only after every user has been processed.
			Parallel.ForEach(userStatisticsList, new ParallelOptions { MaxDegreeOfParallelism = 50 }, userStatistics =>
			{
				// The format leaves out {2}, so dateString is ignored and the file name
				// is just the user id plus "-userreport.html". A '/' in the id would otherwise
				// start a subdirectory, so it is turned into '-'.
				using (ReportWriter userReport = new ReportWriter(string.Format("{0}{3}users{3}{1}-userreport.html",
					location, userStatistics.UserId.Replace('/', '-'), dateString, Path.DirectorySeparatorChar)))
				{
					userReport.WriteUserReport(configuration, domain, totalStatistics, userStatistics, exportDictionary, importDictionary,
						averageExport, averageImport, runTime, dateString);
				}
			});

			// Safe to clear here only because Parallel.ForEach has already waited for all writers.
			exportDictionary.Clear();
			importDictionary.Clear();
		}
	}

	/// <summary>
	/// help class to get display name and value 
	/// </summary>
	public class ReportingLayoutEntity
	{
		public string DisplayName { get; set; }
		public string Value { get; set; }
		/// <summary>
		/// Copied from the attribute and used as the sort key; it is a float so entries can be
		/// placed between whole numbers.
		/// </summary>
		public float Order { get; set; }
	}

	public static class ReportingLayoutHelper
	{
		/// <summary>
		/// With an empty exception list, any platform or category attribute on the property makes
		/// this true.
		/// </summary>
		private static bool IsConfigAttr(PropertyInfo pi)
		{
			return IsConfigAttr(pi, new List<Type> { });
		}

		/// <summary>
		/// True when the property carries an attribute whose type derives from
		/// ConfigurationAttribute or ReportingLayoutCategoryAttribute and is not exactly one of the
		/// excepted types; IsSubclassOf excludes the base types themselves, and Contains matches
		/// exact types, so a subclass of an excepted type still counts. Example: a
		/// GroupWiseSettingAttribute with except holding NotesSettingAttribute and
		/// GlobalSettingAttribute gives true.
		/// </summary>
		private static bool IsConfigAttr(PropertyInfo pi, List<Type> except)
		{
			return pi.GetCustomAttributes(true).Any(x =>
				(x.GetType().IsSubclassOf(typeof(ConfigurationAttribute)) ||
				x.GetType().IsSubclassOf(typeof(ReportingLayoutCategoryAttribute))) &&
				!except.Contains(x.GetType()));
		}

		/// <summary>
		/// The settings of a category that belong to the given platforms: a property marked for a
		/// platform or category whose attribute type is not allowed is skipped (global settings
		/// always pass). The caller's list is not changed.
		/// </summary>
		public static IOrderedEnumerable<ReportingLayoutEntity> GetItems(Configuration configuration, string categoryName, List<Type> allowedAttributes)
		{
			// A copy, so null is treated as empty and adding the global type never alters the
			// caller's list.
			var allowed = new List<Type>(allowedAttributes ?? new List<Type>()) { typeof(GlobalSettingAttribute) };
			List<ReportingLayoutEntity> rle = new List<ReportingLayoutEntity>();

			foreach (PropertyInfo pfi in typeof(Configuration).GetProperties()
				.Where(x => Attribute.IsDefined(x, typeof(ReportingLayoutAttribute))))
			{
				// One disallowed marking attribute is enough to skip the property even if another
				// of its attributes is allowed; a property with no platform or category attribute
				// always passes.
				if (IsConfigAttr(pfi, allowed))
				{
					continue;
				}

				var rla = (ReportingLayoutAttribute)pfi.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).First();
				if (rla.Category == categoryName)
				{
					rle.Add(GetLayoutEntity(configuration, pfi, rla));
				}
			}

			// OrderBy is stable, so entries with equal Order keep the order GetProperties returned
			// them in.
			return rle.OrderBy(x => x.Order);
		}

		/// <summary>
		/// Unlike GetItems this applies no platform filter; shouldBeOnPropertyToo, when given,
		/// additionally requires that attribute on the property, and null disables that check.
		/// </summary>
		public static IOrderedEnumerable<ReportingLayoutEntity> GetAttributesForCategory(
			Configuration configuration, string category, Type shouldBeOnPropertyToo = null)
		{
			List<ReportingLayoutEntity> rle = new List<ReportingLayoutEntity>();

			foreach (PropertyInfo pfi in typeof(Configuration).GetProperties()
				.Where(x => Attribute.IsDefined(x, typeof(ReportingLayoutAttribute))))
			{
				object attr = pfi.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).First();
				if (attr is ReportingLayoutAttribute)
				{
					if (shouldBeOnPropertyToo == null || Attribute.IsDefined(pfi, shouldBeOnPropertyToo))
					{
						ReportingLayoutAttribute rla = attr as ReportingLayoutAttribute;
						if (rla.Category == category)
						{
							rle.Add(GetLayoutEntity(configuration, pfi, rla));
						}
					}
				}
			}

			return rle.OrderBy(x => x.Order);
		}

		/// <summary>
		/// Enums are shown by their description, string and name-value lists through StringUtil,
		/// anything else by ToString, with a null value becoming an empty string.
		/// </summary>
		private static ReportingLayoutEntity GetLayoutEntity(Configuration conf, PropertyInfo pi, ReportingLayoutAttribute rla)
		{
			string returnValue = null;
			// A nullable enum property is not a subclass of Enum, so it falls through to the
			// ToString branch.
			if (pi.PropertyType.IsSubclassOf(typeof(Enum)))
			{
				returnValue = EnumNameConverter.GetDescription(pi.PropertyType, pi.GetValue(conf, null));
			}
			else if (pi.PropertyType == typeof(List<string>))
			{
				List<string> listObject = pi.GetValue(conf, null) as List<string>;
				returnValue = StringUtil.GetListString(listObject);
			}
			else if (pi.PropertyType == typeof(List<NameValueStringPair>))
			{
				List<NameValueStringPair> listObject = pi.GetValue(conf, null) as List<NameValueStringPair>;
				returnValue = StringUtil.GetListString(listObject);
			}
			else
			{
				object o = pi.GetValue(conf, null);
				returnValue = o != null ? o.ToString() : string.Empty;
			}

			return new ReportingLayoutEntity { DisplayName = rla.Name, Value = returnValue, Order = rla.Order };
		}

		/// <summary>
		/// Both category and subcategory must match by exact, case-sensitive string equality.
		/// </summary>
		public static IOrderedEnumerable<ReportingLayoutEntity> GetAttributesForCategoryAndSubCategory(Configuration configuration, string category, string subCategory,  Type shouldBeOnPropertyToo = null)
		{
			List<ReportingLayoutEntity> rle = new List<ReportingLayoutEntity>();

			foreach (PropertyInfo pfi in typeof(Configuration).GetProperties()
				.Where(x => Attribute.IsDefined(x, typeof(ReportingLayoutAttribute))))
			{
				object attr = pfi.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).First();
				if (attr is ReportingLayoutAttribute)
				{
					if (shouldBeOnPropertyToo == null || Attribute.IsDefined(pfi, shouldBeOnPropertyToo))
					{
						ReportingLayoutAttribute rla = attr as ReportingLayoutAttribute;
						if (rla.Category == category && rla.SubCategory == subCategory)
						{
							rle.Add(GetLayoutEntity(configuration, pfi, rla));
						}
					}
				}
			}

			return rle.OrderBy(x => x.Order);
		}

		/// <summary>
		/// Each list pairs the platform's setting attribute type with its category type; Pst and
		/// MailArchive carry only a category type, and all GroupWise versions share one list.
		/// </summary>
		public static List<Type> GetAttributesForExportPlatform(MigrationPlatformExport migrationPlatform)
		{
			switch (migrationPlatform)
			{
				case MigrationPlatformExport.LotusNotes:
					return new List<Type> { typeof(NotesSettingAttribute), typeof(LotusNotes) };
				case MigrationPlatformExport.GroupWise65:
				case MigrationPlatformExport.GroupWise70:
				case MigrationPlatformExport.GroupWise80:
				case MigrationPlatformExport.GroupWise2014:
					return new List<Type> { typeof(GroupWiseSettingAttribute), typeof(Core.GroupWise) };
			}

			// Checked between the two switches, so any platform the helper classes as Exchange
			// never reaches the default below.
			if (PlatformVersionHelper.IsExchangeWSExportPlatform(migrationPlatform))
			{
				return new List<Type> { typeof(ExchangeWsExportSettingAttribute), typeof(ExchangeWs) };
			}

			switch (migrationPlatform)
			{
				case MigrationPlatformExport.GoogleAppsMigration:
					return new List<Type> { typeof(GoogleExportSettingAttribute), typeof(GoogleApps), typeof(GMailSettingAttribute) };
				case MigrationPlatformExport.Scalix:
					return new List<Type> { typeof(ScalixSettingAttribute), typeof(Core.Scalix) };
				case MigrationPlatformExport.Zimbra:
					return new List<Type> { typeof(ZimbraSettingAttribute), typeof(Core.Zimbra) };
				case MigrationPlatformExport.Imap:
					return new List<Type> { typeof(ImapSettingAttribute), typeof(ImapCategory) };
				case MigrationPlatformExport.OracleCommunications:
					return new List<Type> { typeof(OracleCommunicationsSettingAttribute), typeof(ImapCategory) };
				case MigrationPlatformExport.FileSystem:
					return new List<Type> { typeof(FileSystemSettingAttribute), typeof(Core.FileSystem) };
				case MigrationPlatformExport.Dropbox:
					return new List<Type> { typeof(DropboxExportSettingAttribute), typeof(Core.Dropbox) };
				case MigrationPlatformExport.Box:
					return new List<Type> { typeof(BoxExportSettingAttribute), typeof(Core.Box) };
				case MigrationPlatformExport.Pst:
					return new List<Type> { typeof(Core.Pst) };
                case MigrationPlatformExport.MailArchive:
                    return new List<Type> { typeof(Core.MailArchive) };
				case MigrationPlatformExport.SharePoint2010:
				case MigrationPlatformExport.SharePoint2013:
					return new List<Type> { typeof(SharePointOnPremiseExportSettingAttribute), typeof(Core.SharePoint) };
				case MigrationPlatformExport.AzureStorage:
					return new List<Type> { typeof(AzureStorageSettingsAttribute), typeof(Core.Azure) };
                case MigrationPlatformExport.AmazonStorage:
                    return new List<Type> { typeof(AmazonStorageSettingsAttribute), typeof(Core.Amazon) };
                case MigrationPlatformExport.GoogleCloudStorage:
					return new List<Type> { typeof(GoogleCloudStorageSettingsAttribute), typeof(GoogleCloudStorage) };
				case MigrationPlatformExport.GoogleVault:
					return new List<Type> { typeof(GoogleExportSettingAttribute), typeof(GMailSettingAttribute), typeof(GoogleVaultSettingAttribute), typeof(GoogleVaultArchive) };
				case MigrationPlatformExport.GoogleTakeout:
					return new List<Type> { typeof(GoogleCloudStorageSettingsAttribute), typeof(GoogleTakeoutSettingsAttribute), typeof(GoogleCloudStorage) };
				// Any platform not matched above throws, with the platform name as the message.
				default:
					throw new ArgumentException(migrationPlatform.ToString());
			}
		}

		public static List<Type> GetAttributesForImportPlatform(MigrationPlatformImport migrationPlatformImport)
		{
			// Checked in this order, so a platform matched by the Google helper returns here
			// before the Exchange check; every other import platform not listed below throws.
			if (PlatformVersionHelper.IsGoogleImportPlatform(migrationPlatformImport))
			{
				return new List<Type> { typeof(GoogleApps), typeof(GMailSettingAttribute) };
			}
			if (PlatformVersionHelper.IsExchangeWSImportPlatform(migrationPlatformImport))
			{
				return new List<Type> { typeof(ExchangeWsSettingAttribute), typeof(ExchangeWs) };
			}
			if (migrationPlatformImport == MigrationPlatformImport.AzureStorage)
			{
				return new List<Type> { typeof(AzureStorageSettingsAttribute), typeof(Core.Azure) };
			}
			if (migrationPlatformImport == MigrationPlatformImport.AmazonStorage)
			{
				return new List<Type> { typeof(AmazonStorageSettingsAttribute), typeof(Core.Amazon) };
			}
			if (migrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
			{
				return new List<Type> { typeof(GoogleCloudStorageSettingsAttribute), typeof(GoogleCloudStorage) };
			}

			throw new ArgumentException(migrationPlatformImport.ToString());
		}
	}
}
