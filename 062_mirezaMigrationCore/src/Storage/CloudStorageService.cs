using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using mireza.Common;
using NLog;

namespace mireza.Migration.Core.Storage
{
	/// <summary>
	/// Abstract cloud storage.
	/// </summary>
	public abstract partial class CloudStorageService : ICloudStorageService
	{
		#region Fields
		private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageService));

		protected const int MAX_RETRIES = 10;

		protected const string CHILDREN_PROPERTY_NAME = "Children";

		protected readonly Configuration Configuration;
		protected readonly bool IsExport;
		protected readonly UserConfiguration UserConfiguration;
		/// <summary>
		/// Object types whose stored objects Init caches on import; entries equal to None are
		/// skipped.
		/// </summary>
		protected readonly StorageObjectType[] ObjectTypes;
		protected readonly int PageSize;
		protected readonly ICloudStorageCompressor Compressor;

		protected string _bucketName;

		protected readonly string[] TakeoutWantedFileTypes = new string[] { ".eml", ".ics" };

		//Encoding used for UTF8 data
		private readonly Encoding CurrentEncoding = Encoding.UTF8;

		protected TimeSpan _retryBackoff = TimeSpan.FromSeconds(1.0);

		/// <summary>
		/// Created only by Init on imports. CacheCloudStorageObjects writes through it, so it stays
		/// null for exports or when no UserConfiguration was given.
		/// </summary>
		IDbAccess _dbAccessInternalCloudStorageObject;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Only configuration is checked. A null userConfiguration is allowed and makes Init do
		/// nothing; the compressor is built from the same configuration.
		/// </summary>
		protected CloudStorageService(
			Configuration configuration,
			bool isExport,
			int pageSize,
			UserConfiguration userConfiguration = null,
			params StorageObjectType[] objectTypes)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));

			Configuration = configuration;
			IsExport = isExport;
			UserConfiguration = userConfiguration;
			ObjectTypes = objectTypes;
			PageSize = pageSize;
			Compressor = new CloudStorageCompressor(Configuration);
		}
		#endregion Constructors

		#region Properties

		public abstract string MetaDataPrefix { get; }
		#endregion Properties

		#region Abstract Methods
		public abstract bool EncryptObjects();

		public abstract string GetCloudStorageContentUrl(string objectName);

		public abstract void UploadObject(CloudStorageContentReference reference, Stream content, bool requireEncryption = false, string hash = null);
		public abstract void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true);

		public abstract IHashedStream DownloadObject(string objectName, StreamType streamType = StreamType.Memory, string tempFile = null);
		public abstract byte[] DownloadObjectBytes(string objectName);

		public abstract InternalCloudStorageObject GetCloudStorageObject(string objectName);

		public abstract IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true);
		public abstract void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true);

		public abstract void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction);

		public abstract void DeleteObject(string objectName);

		public abstract bool HasItems(string prefix);

		public abstract void ValidateBucketName(string bucketName);

		public abstract bool IsValidFileSize(long fileSize);

		public abstract bool CheckStorageConnection();

		#endregion Abstract Methods

		#region Methods

		#region Public Methods
		public virtual void Init()
		{
			if (UserConfiguration != null)
			{
				//If it's an import, we need to check if anything exists that was exported before
				if (Array.Exists(ObjectTypes, o => o != StorageObjectType.None) && !IsExport)
				{
					// The database access must exist before ListObjects below runs, since its
					// callback inserts through it.
					_dbAccessInternalCloudStorageObject = DbAccessFactory.Create(
						Configuration,
						typeof(InternalCloudStorageObject),
						UserConfiguration.ImportName,
						true);

					foreach (StorageObjectType storageObjectType in ObjectTypes.Where(o => o != StorageObjectType.None))
					{
						string prefix = BuildMetadataObjectNameFolder(
							UserConfiguration.ImportName,
							Configuration.ImportDomain,
							storageObjectType,
							StorageFileObjectType.None,
							0,
							0,
							0);
						_logger.Debug("Caching Cloud storage objects with prefix: '{0}'.", prefix);

						//Cache all objects
						ListObjects(prefix, CacheCloudStorageObjects);

						_logger.Debug("Caching Cloud storage objects with prefix: '{0}'... DONE", prefix);
					}
				}
			}
		}
		#endregion Public Methods

		#region Protected methods

		/// <summary>
		/// Hands one page to the action, either whole or reduced to the filtered list. With the
		/// filter on, objects with null Metadata are dropped, and an empty list can still reach the
		/// action.
		/// </summary>
		protected void ProcessCloudStorageObjects(Action<List<InternalCloudStorageObject>> action, List<InternalCloudStorageObject> cloudStorageObjects, bool itemsWithMetaDataOnly = true)
		{
			//Skip all non-metadata items if we don't export content
			if (itemsWithMetaDataOnly)
			{
				// Keeps only objects carrying the original item id marker or the user node id that
				// CloudStorageUserImporter writes on user objects, so plain content objects never reach the action.
				List<InternalCloudStorageObject> metadataCloudStorageObjects = cloudStorageObjects.Where(o => o.Metadata != null &&
																											  (o.Metadata.ContainsKey(CloudStorageConstants.ORIGINAL_ITEM_ID_METADATA_MARKER) || o.Metadata.ContainsKey(MetaMigratedDataKeyUserNodeId))).ToList();

				_logger.Debug("Adding objects: {0}/{1}", metadataCloudStorageObjects.Count, cloudStorageObjects.Count);
				action(metadataCloudStorageObjects);
			}
			else
			{
				action(cloudStorageObjects);
			}
		}

		/// <summary>
		/// Returns a hashed stream plus a flag that is true only for the RFC 822 temp-file stream.
		/// Both temp-file kinds write to tempFile or, when none is given, to a new GUID
		/// concatenated directly onto the temp folder string from the storage context. Memory
		/// ignores tempFile.
		/// </summary>
		protected (IHashedStream, bool) CreateStream(StreamType streamType, string tempFile = null)
		{
			switch (streamType)
			{
				case StreamType.Memory:
					IHashedStream memoryStream = new HashedMemoryStreamWrapper(
						FileHashUtils.GetType(Configuration.MigrationPlatform),
						FileHashUtils.GetImportType(Configuration));

					return (memoryStream, false);
				case StreamType.TempFileRfc822:
					if (string.IsNullOrEmpty(tempFile))
					{
						tempFile = Configuration.StorageContext.GetTempFolder(Configuration.ApplicationName) + Guid.NewGuid().ToString();
					}
					IHashedStream fileRfc822Stream = new HashedRfc822CryptoStreamWrapper(
						tempFile,
						FileHashUtils.GetType(Configuration.MigrationPlatform),
						FileHashUtils.GetImportType(Configuration),
						modifyMessageIds: false);

					return (fileRfc822Stream, true);
				// Any other value, including TempFile, gets a resettable file-backed stream and a
				// false flag.
				default:
					//StreamType.TempFile
					if (string.IsNullOrEmpty(tempFile))
					{
						tempFile = Configuration.StorageContext.GetTempFolder(Configuration.ApplicationName) + Guid.NewGuid().ToString();
					}
					IHashedStream fileStream = new HashedResettableCryptoStreamWrapper(
						tempFile,
						FileHashUtils.GetType(Configuration.MigrationPlatform),
						FileHashUtils.GetImportType(Configuration));
					return (fileStream, false);
			}
		}

		/// <summary>
		/// Idempotent: a name already starting with MetaDataPrefix is returned as is, so a second
		/// call adds no second prefix. With an empty prefix every name starts with it and comes
		/// back unchanged. Empty names throw.
		/// </summary>
		protected string AddMetaDataKeyNamePrefix(string name)
		{
			ThrowIf.Argument.IsEmpty(name, nameof(name));

			//Add meta data prefix
			return name.StartsWith(MetaDataPrefix) ? name : MetaDataPrefix + name;
		}

		/// <summary>
		/// Inverse of AddMetaDataKeyNamePrefix: removes one leading prefix when present. Names
		/// without it, or any name when the prefix is null or empty, come back unchanged.
		/// </summary>
		protected string StripMetaDataKeyNamePrefix(string name)
		{
			ThrowIf.Argument.IsEmpty(name, nameof(name));

			//Remove meta data prefix
			return string.IsNullOrEmpty(MetaDataPrefix) || !name.StartsWith(MetaDataPrefix) ? name : name.Substring(MetaDataPrefix.Length);
		}

		public string BuildMetadataObjectName(
			string userId,
			string domainName,
			StorageObjectType objectType,
			DateTime? date,
			string id,
			StorageFileObjectType fileObjectType = StorageFileObjectType.None)
		{
			//<userid>/metadata/<userObjectType>/<dateobject>/<objects>
			//e.g. "adminpersonal/metadata/tasks/2018/06/<JsonMetaData>.json.gzip"
			ThrowIf.Argument.IsEmpty(userId, nameof(userId));
			ThrowIf.Argument.IsEmpty(domainName, nameof(domainName));

			if (objectType == StorageObjectType.None)
			{
				throw new ArgumentException("Storage object type cannot be none.");
			}

			ThrowIf.Argument.IsEmpty(id, nameof(id));

			int year = 0;
			int month = 0;
			int day = 0;

			if (date.HasValue)
			{
				// A non-UTC date is converted first, so a local time near midnight can land in the
				// neighbouring day's folder.
				DateTime utcDate = ToUtc(date.Value);
				year = utcDate.Year;
				month = utcDate.Month;
				day = utcDate.Day;
			}

			string folder = BuildMetadataObjectNameFolder(userId, domainName, objectType, fileObjectType, year, month, day);

			return $"{folder}{id}.json";
		}

		/// <summary>
		/// The name depends only on a SHA-256 digest of id, not on the content bytes, so the same
		/// id always maps to the same object under content/sha256/.
		/// </summary>
		public string BuildContentObjectName(string id)
		{
			return $@"content/sha256/{StringUtil.ByteArrayToString(StringUtil.SHA256(id))}";
		}

		public string BuildUserObjectName(string userId, string domainName)
		{
			// bucketname/metadata/user/<usergoogleid>.json.gzip
			// bucketname/metadata/users/<clouddomain>/<usernameonly>.json.gzip
			ThrowIf.Argument.IsEmpty(userId, nameof(userId));
			ThrowIf.Argument.IsEmpty(domainName, nameof(domainName));

			string addrDomain = StringUtil.GetEmailDomainPart(userId, out bool isEmail);

			if (!isEmail || !addrDomain.Equals(domainName, StringComparison.OrdinalIgnoreCase))
			{
				userId = $"{userId}@{domainName}";
			}

			return "metadata/user/" + userId;
		}
		/// <summary>
		/// Generates a set of object name prefixes for export or import dump/load
		/// </summary>
		/// <returns>Returns a list of object name prefixes</returns>
		public List<string> BuildMetadataListPrefixes(
			string userId,
			string domainName,
			StorageObjectType objectType = StorageObjectType.None,
			DateTime? fromDate = null,
			DateTime? toDate = null,
			StorageFileObjectType fileObjectType = StorageFileObjectType.None)
		{
			// With objectType None the folder builder ignores year, month and day, so every prefix
			// collapses to the user folder metadata/<name>@<domain>/.
			ThrowIf.Argument.IsEmpty(userId, nameof(userId));
			ThrowIf.Argument.IsEmpty(domainName, nameof(domainName));

			List<string> objects = new();

			//fromDate and toDate are converted to dates without timestamp
			if (fromDate.HasValue && toDate.HasValue)
			{
				// Times are cut off with .Date and no UTC conversion is applied here, unlike
				// BuildMetadataObjectName. A reversed range (toDate before fromDate) matches none
				// of the branches below and returns an empty list.
				DateTime d1 = fromDate.Value.Date;
				DateTime d2 = toDate.Value.Date;

				int days = (d2 - d1).Days;
				int months = ((d2.Year - d1.Year) * 12) + d2.Month - d1.Month;
				int year = d2.Year - d1.Year;

				//bucket/metadata/messages/2018/02/BnczVggYz
				if (days == 0)
				{
					//Same day
					string folder = BuildMetadataObjectNameFolder(userId, domainName, objectType, fileObjectType, d1.Year, d1.Month, d1.Day);
					objects.Add(folder);
				}
				else
				{
					// Same or adjacent month: one day folder per day, both ends included. For
					// example, 2018-06-28 to 2018-07-03 gives six day folders.
					if (year == 0 && (months == 0 || months == 1) && days > 0)
					{
						objects.AddRange(AddDaysOfMonth(userId, domainName, objectType, d1, d2, fileObjectType));
					}
					else if (year == 0 && months > 1)
					{
						// Partial first and last months become day folders and the full months
						// between become month folders. Example 2018-03-15 to 2018-06-10: days 15
						// to 31 of March, months 4 and 5, then days 1 to 10 of June. If fromDate
						// is the 1st, or toDate the last day, of its month, that month is listed
						// as a month folder instead.
						List<string> d1Months = BuildExtraMonthsAsDays(userId, domainName, objectType, d1, fileObjectType);
						List<string> d2Months = BuildStartMonth(userId, domainName, objectType, d2, fileObjectType);

						DateTime startMonth = BuildStartDate(d1, d1Months);
						DateTime endMonth = BuildEndDate(d2, d2Months);

						List<string> allMonths = AddMonthsOfYear(userId, domainName, objectType, startMonth, endMonth, fileObjectType);

						objects.AddRange(d1Months);
						objects.AddRange(allMonths);
						objects.AddRange(d2Months);
					}
					else
					{
						if (year > 0)
						{
							List<string> d1Months = BuildExtraMonthsAsDays(userId, domainName, objectType, d1, fileObjectType);
							List<string> d2Months = BuildStartMonth(userId, domainName, objectType, d2, fileObjectType);

							DateTime startMonth = BuildStartDate(d1, d1Months);
							DateTime endMonth = BuildEndDate(d2, d2Months);

							List<string> allYears = new();
							List<string> allMonths = new();
							List<string> allDays = new();

							// One year apart: the same month fill as above, crossing New Year.
							// Example 2017-11-20 to 2018-02-10: days 20 to 30 of November, months
							// 12 and 1, then days 1 to 10 of February.
							if (year == 1)
							{
								allMonths = AddMonthsOfYear(userId, domainName, objectType, startMonth, endMonth, fileObjectType);
							}
							else
							{
								//add 1st year
								DateTime startYear = new(startMonth.Year + 1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
								// Two or more years apart: months to the end of the first year,
								// one year folder per full year between, then the final year's
								// months before endMonth (held in allDays). Example 2016-05-10 to
								// 2019-03-05: days 10 to 31 of May 2016, months 6 to 12 of 2016,
								// years 2017 and 2018, months 1 and 2 of 2019, then days 1 to 5 of
								// March 2019.
								allMonths.AddRange(AddMonthsOfYear(userId, domainName, objectType, startMonth, startYear, fileObjectType));

								//add last year
								DateTime endYear = new(endMonth.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
								allDays.AddRange(AddMonthsOfYear(userId, domainName, objectType, endYear, endMonth, fileObjectType));

								//add years
								for (DateTime start = startYear; start < endYear; start = start.AddYears(1))
								{
									// Month and day 0 make the folder end at the year, so it
									// covers the whole year.
									allYears.Add(BuildMetadataObjectNameFolder(userId, domainName, objectType, fileObjectType, start.Year, 0, 0));
								}
							}

							// The result keeps date order: leading days, first-year months, full
							// years, last-year months, trailing days.
							objects.AddRange(d1Months);
							objects.AddRange(allMonths);
							objects.AddRange(allYears);
							objects.AddRange(allDays);
							objects.AddRange(d2Months);
						}
					}
				}
			}
			else
			{
				//get everything
				//bucket/metadata/messages/
				string folder = BuildMetadataObjectNameFolder(userId, domainName, objectType, fileObjectType, 0, 0, 0);

				// Without both dates a single folder covers the whole type, or the whole user when
				// objectType is None.
				objects.Add(folder);
			}

			return objects;
		}
		#endregion Public Methods

		#region Private Methods
		/// <summary>
		/// Exclusive end for the month loop. When trailing day folders exist, months stop at the
		/// 1st of toDate's month so that month is not listed twice. Otherwise toDate is its month's
		/// last day, which still lets that month in.
		/// </summary>
		private DateTime BuildEndDate(DateTime sentDate, List<string> monthsAsDays)
		{
			DateTime endDate = sentDate;
			if (monthsAsDays.Any())
			{
				endDate = new DateTime(sentDate.Year, sentDate.Month, 1, 0, 0, 0, DateTimeKind.Utc);
			}

			return endDate;
		}

		/// <summary>
		/// Start for the month loop. After leading day folders, months start on the 1st of the next
		/// month; otherwise fromDate is already a 1st and its own month is included.
		/// </summary>
		private DateTime BuildStartDate(DateTime sentDate, List<string> monthsAsDays)
		{
			DateTime startDate = sentDate;
			if (monthsAsDays.Any())
			{
				DateTime nextMonth = sentDate.AddMonths(1);
				startDate = new DateTime(nextMonth.Year, nextMonth.Month, 1, 0, 0, 0, DateTimeKind.Utc);
			}

			return startDate;
		}

		/// <summary>
		/// Day folders from the 1st through d2, or none when d2 is the month's last day so the
		/// whole month can be listed as a month folder.
		/// </summary>
		private List<string> BuildStartMonth(string userId, string domainName, StorageObjectType objectType, DateTime d2, StorageFileObjectType fileObjectType = StorageFileObjectType.None)
		{
			List<string> d2Months = new();
			int daysInMonth = DateTime.DaysInMonth(d2.Year, d2.Month);
			DateTime start = new(d2.Year, d2.Month, 1, 0, 0, 0, DateTimeKind.Utc);

			if (d2.Day < daysInMonth)
			{
				d2Months.AddRange(AddDaysOfMonth(userId, domainName, objectType, start, d2, fileObjectType));
			}

			return d2Months;
		}

		/// <summary>
		/// Day folders from d1 through its month's last day, or none when d1 is the 1st.
		/// </summary>
		private List<string> BuildExtraMonthsAsDays(string userId, string domainName, StorageObjectType objectType, DateTime d1, StorageFileObjectType fileObjectType = StorageFileObjectType.None)
		{
			List<string> d1Months = new();

			if (d1.Day != 1)
			{
				int daysInMonth = DateTime.DaysInMonth(d1.Year, d1.Month);

				DateTime end = new(d1.Year, d1.Month, daysInMonth, 0, 0, 0, DateTimeKind.Utc);
				d1Months.AddRange(AddDaysOfMonth(userId, domainName, objectType, d1, end, fileObjectType));
			}

			return d1Months;
		}

		/// <summary>
		/// One month folder per month while the date stays before endDate. Every caller passes a
		/// 1st of the month as startDay, so each step lands on the next month's 1st.
		/// </summary>
		private List<string> AddMonthsOfYear(string userId, string domainName, StorageObjectType objectType, DateTime startDay, DateTime endDate, StorageFileObjectType fileObjectType = StorageFileObjectType.None)
		{
			List<string> objects = new();

			for (DateTime start = startDay; start < endDate; start = start.AddMonths(1))
			{
				string months = BuildMetadataObjectNameFolder(userId, domainName, objectType, fileObjectType, start.Year, start.Month, 0);
				objects.Add(months);
			}

			return objects;
		}

		/// <summary>
		/// One day folder per day, both ends inclusive; returns nothing when d1 is after d2.
		/// </summary>
		private List<string> AddDaysOfMonth(string userId, string domainName, StorageObjectType objectType, DateTime d1, DateTime d2, StorageFileObjectType fileObjectType = StorageFileObjectType.None)
		{
			List<string> objects = new();

			for (DateTime start = d1; start <= d2; start = start.AddDays(1))
			{
				string days = BuildMetadataObjectNameFolder(userId, domainName, objectType, fileObjectType, start.Year, start.Month, start.Day);
				objects.Add(days);
			}

			return objects;
		}

		/// <summary>
		/// Each level is added only when the one above it was, so a month without a year, or a year
		/// without a type, is ignored. Every folder ends with /, so a listing prefix for month 1
		/// does not also match month 10 or 11. An empty userId gives an empty string.
		/// </summary>
		private string BuildMetadataObjectNameFolder(string userId, string domainName, StorageObjectType objectType, StorageFileObjectType fileObjectType, int year, int month, int day)
		{
			StringBuilder sb = new();

			if (!string.IsNullOrEmpty(userId))
			{
				// The user folder joins the name part of userId to domainName, so a different
				// domain inside userId is replaced.
				string tmp = StringUtil.GetEmailNamePart(userId) + "@" + domainName;

				//append object folders
				sb.AppendFormat(@"metadata/{0}/", tmp);

				if (objectType != StorageObjectType.None)
				{
					sb.AppendFormat(@"{0}/", objectType.ToString());

					if (fileObjectType != StorageFileObjectType.None)
					{
						sb.AppendFormat(@"{0}/", fileObjectType.ToString());
					}

					if (year > 0)
					{
						sb.AppendFormat(@"{0}/", year);
						if (month > 0)
						{
							sb.AppendFormat(@"{0}/", month);
							if (day > 0)
							{
								sb.AppendFormat(@"{0}/", day);
							}
						}
					}
				}
			}

			return sb.ToString();
		}
		#endregion Private Methods

		/// <summary>
		/// Gets the unique domain to use when storing data.
		/// For exports, cloud storage data is stored to the export domain.
		/// For imports, Cloud storage data is stored to the import domain.
		/// </summary>
		/// <value>
		/// The cloud storage domain.
		/// </value>
		public string CloudStorageDomain => IsExport ? Configuration.ExportDomain : Configuration.ImportDomain;

		/// <summary>
		/// Serializes item with null properties left out, using the contract resolver when one is
		/// given. Encodes the text as UTF-8 without a byte order mark and returns a new
		/// MemoryStream positioned at the start; the caller owns and disposes it. Failures are
		/// logged with the item type and rethrown.
		/// </summary>
		public Stream GenerateJsonMetaDataStream<T>(T item, Formatting formatting = Formatting.Indented, DefaultContractResolver contractResolver = null)
		{
			ThrowIf.Argument.IsNull(item, nameof(item));
			ThrowIf.Argument.IsNull(formatting, nameof(formatting));
			try
			{
				JsonSerializerSettings serializerSettings = new()
				{
					NullValueHandling = NullValueHandling.Ignore
				};

				if (contractResolver != null)
				{
					serializerSettings.ContractResolver = contractResolver;
				}

				string json = JsonConvert.SerializeObject(item, formatting, serializerSettings);

				return new MemoryStream(CurrentEncoding.GetBytes(json));
			}
			catch (Exception ex)
			{
				_logger.Error(ex,
					"Unable to generate MetaData Stream for item type '{0}'",
					typeof(T).FullName);

				throw;
			}
		}

		/// <summary>
		/// Lists everything under metadata/ and keeps objects whose last path segment ends with @
		/// plus CloudStorageDomain. That matches names built by BuildUserObjectName rather than
		/// .json item names, and the comparison is case-sensitive. Each user found becomes a new
		/// UserConfiguration with both ExportName and ImportName taken from the stored ImportName
		/// and documents processing switched on.
		/// </summary>
		public List<UserConfiguration> GetAllUsers()
		{
			List<UserConfiguration> userConfigurations = new();
			IEnumerable<InternalCloudStorageObject> internalCloudStorageObjects = ListObjects("metadata/", itemsWithMetadataOnly: true);

			foreach (InternalCloudStorageObject storageObject in internalCloudStorageObjects)
			{
				string[] paths = storageObject.Id.Split('/');
				string id = paths.LastOrDefault();

				if (!string.IsNullOrEmpty(id) && id.EndsWith("@" + CloudStorageDomain)) // On new Storage, 'user' folder was removed. e.g. metadata/user/<userid>.json.gzip
				{
					UserConfiguration user = GetUserFromJson(id);

					if (user != null)
					{
						UserConfiguration userConfiguration = new(Configuration)
						{
							ExportName = user.ImportName,
							ImportName = user.ImportName,
							GivenName = user.GivenName,
							FamilyName = user.FamilyName,
							DocumentsPath = user.DocumentsPath,
							ObjectType = UserType.User,
							ExportObjectType = UserType.User,
							ProcessDocuments = true,
						};

						userConfigurations.Add(userConfiguration);
					}
				}
			}

			return userConfigurations;
		}

		/// <summary>
		/// Reads the whole stream as text, rewinding first when seekable and leaving the stream
		/// open for the caller; empty text yields default(T). Otherwise it builds an instance with
		/// the constructor chosen for T and fills it with PopulateObject, ignoring nulls and
		/// unknown JSON members.
		/// </summary>
		public T CreateInternalObjectFromJsonMetaDataStream<T>(Stream stream, string userId)
		{
			ThrowIf.Argument.IsNull(stream, nameof(stream));
			ThrowIf.Argument.IsEmpty(userId, nameof(userId));

			Type type = typeof(T);

			T obj = default;

			try
			{
				JsonSerializerSettings serializerSettings = new()
				{
					NullValueHandling = NullValueHandling.Ignore,
					MissingMemberHandling = MissingMemberHandling.Ignore,
					ContractResolver = new IgnoreUserIdContractResolver()
				};

				if (stream.CanSeek)
				{
					//Force from start
					stream.Seek(0, SeekOrigin.Begin);
				}

				using (StreamReader streamReader = new(stream, CurrentEncoding, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true))
				{
					string jsonStr = streamReader.ReadToEnd();
					if (!string.IsNullOrEmpty(jsonStr))
					{
						// InternalDocument takes Configuration, userId and a null third argument.
						// A type without the matching constructor makes Activator throw, and that
						// is logged and rethrown below.
						if (type == typeof(InternalDocument))
						{
							obj = (T)Activator.CreateInstance(type, Configuration, userId, null);
						}
						else if (type == typeof(InternalTask))
						{
							// StorageId is removed from the task JSON before populating, so the
							// new task keeps its own StorageId instead of the stored value.
							JObject jsonObject = JObject.Parse(jsonStr);
							jsonObject.Remove("StorageId");
							jsonStr = jsonObject.ToString();
							obj = (T)Activator.CreateInstance(type, Configuration, userId);
						}
						else if (type == typeof(CloudStorageMailMetadata))
						{
							obj = (T)Activator.CreateInstance(type);
						}
						else
						{
							obj = (T)Activator.CreateInstance(type, Configuration, userId);
						}

						JsonConvert.PopulateObject(jsonStr, obj, serializerSettings);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Unable to create '{0}' from json stream.", type.FullName);

				throw;
			}

			return obj;
		}

		/// <summary>
		/// Moves the current location into CloudStorageOriginalLocation and gives OriginalLocation
		/// a new GUID. A second call would overwrite the saved value with the first GUID.
		/// </summary>
		public void SetDocumentLocationProperties(InternalDocument document)
		{
			ThrowIf.Argument.IsNull(document, nameof(document));

			document.CloudStorageOriginalLocation = document.OriginalLocation;
			document.OriginalLocation = Guid.NewGuid().ToString();
		}
		#endregion Methods

		#region Private Functions
		/// <summary>
		/// Same reading steps as CreateInternalObjectFromJsonMetaDataStream, but for types with a
		/// parameterless constructor and without the custom contract resolver.
		/// </summary>
		private T GetObjectFromJsonMetaDataStream<T>(Stream stream)
		{
			ThrowIf.Argument.IsNull(stream, nameof(stream));

			T obj = default;

			try
			{
				JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
				{
					NullValueHandling = NullValueHandling.Ignore,
					MissingMemberHandling = MissingMemberHandling.Ignore
				};

				if (stream.CanSeek)
				{
					//Force from start
					stream.Seek(0, SeekOrigin.Begin);
				}

				using (StreamReader streamReader = new StreamReader(stream, CurrentEncoding, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true))
				{
					var jsonStr = streamReader.ReadToEnd();
					if (!string.IsNullOrEmpty(jsonStr))
					{
						obj = (T)Activator.CreateInstance(typeof(T));

						JsonConvert.PopulateObject(jsonStr, obj, serializerSettings);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Unable to create '{0}' from json stream.",
					typeof(T).FullName);

				throw;
			}

			return obj;
		}

		/// <summary>
		/// Utc dates pass through. Local and Unspecified dates go through ToUniversalTime, which
		/// treats Unspecified as local time.
		/// </summary>
		private DateTime ToUtc(DateTime date)
		{
			return date.Kind != DateTimeKind.Utc ? date.ToUniversalTime() : date;
		}

		/// <summary>
		/// ListObjects callback used by Init: turns each object on a page into a dictionary and
		/// inserts the page in one bulk call. Any failure is logged and rethrown.
		/// </summary>
		private void CacheCloudStorageObjects(List<InternalCloudStorageObject> cloudStorageObjects)
		{
			try
			{
				List<Dictionary<string, object>> items = new(cloudStorageObjects.Count);

				foreach (InternalCloudStorageObject cloudStorageObject in cloudStorageObjects)
				{
					items.Add((Dictionary<string, object>)cloudStorageObject.AsDictionary());
				}

				_dbAccessInternalCloudStorageObject.BulkInsert(items);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Unable to store cloud storage object in Db");

				throw;
			}
		}
		#endregion Private Functions
	}
}
