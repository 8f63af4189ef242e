using mireza.Common;
using Newtonsoft.Json;
using NLog;
using StackExchange.Redis;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// One row of running migration counters and byte volumes, stored under the fixed id of an
    /// all-zero Guid so every writer for an application updates the same record.
    /// </summary>
    public class TotalStatistics
    {
        /// <summary>
        /// Used by JSON deserialization of per-server snapshots; such an instance has no database
        /// access until Load is called, and Load then needs a configuration that this constructor
        /// never sets.
        /// </summary>
        public TotalStatistics()
        {
            Id = Guid.Empty.ToString();
        }


	public TotalStatistics(Configuration configuration)
	{
	    Id = Guid.Empty.ToString();
	    this.configuration = configuration;
		// The database handle is created once here and reused by every Increment call on this
		// instance.
		_dbAccess  = DbAccessFactory.Create(this.configuration, this.GetType(), null, true);
	}

	/// <summary>
	/// As the constructor above, with a given database handle; without one (null) the handle is
	/// created as there.
	/// </summary>
	public TotalStatistics(Configuration configuration, IDbAccess dbAccess) : this(configuration)
	{
		if (dbAccess != null)
		{
			_dbAccess = dbAccess;
		}
	}

        [PrimaryKey(true)]
        public string Id { get; set; }

		public int EmailExportSuccess { get; set; }
		public int AppointmentExportSuccess { get; set; }
		public int ContactExportSuccess { get; set; }
		public int GroupExportSuccess { get; set; }

		public int OtherExportSuccess { get; set; }

		public int DocumentExportSuccess { get; set; }

		public int EmailExportFailure { get; set; }
		public int AppointmentExportFailure { get; set; }
		public int ContactExportFailure { get; set; }
		public int GroupExportFailure { get; set; }
		public int GroupMemberExportSuccess { get; set; }
		public int GroupMemberExportFailure { get; set; }
		public int OtherExportFailure { get; set; }

        public int DocumentExportFailure { get; set; }

        public long SizeExported { get; set; }

		public int EmailImportSuccess { get; set; }=0;
		public int AppointmentImportSuccess { get; set; }=0;
		public int ContactImportSuccess { get; set; }=0;
		public int GroupImportSuccess { get; set; }=0;
		public int GroupMemberImportSuccess { get; set; }=0;
		public int GroupMemberImportFailure { get; set; }=0;
		public int OtherImportSuccess { get; set; }=0;

		public int DocumentImportSuccess { get; set; }=0;
		public int EmailImportFailure { get; set; }
		public int AppointmentImportFailure { get; set; }
		public int ContactImportFailure { get; set; }
		public int GroupImportFailure { get; set; }
		public int OtherImportFailure { get; set; }
        public int DocumentImportFailure { get; set; }
        public long SizeImported { get; set; }

        public int TaskExportSuccess { get; set; }
        public int TaskExportFailure { get; set; }
        public int TaskImportSuccess { get; set; }
        public int TaskImportFailure { get; set; }

        public int NoteExportSuccess { get; set; }
        public int NoteExportFailure { get; set; }
        public int NoteImportSuccess { get; set; }
        public int NoteImportFailure { get; set; }
        public int SiteMetadataExportSuccess { get; set; }
        public int SiteMetadataExportFailure { get; set; }
        public int SiteMetadataImportSuccess { get; set; }
        public int SiteMetadataImportFailure { get; set; }

        public int ChatMessageExportSuccess { get; set; }
        public int ChatMessageExportFailure { get; set; }
        public int ChatMessageImportSuccess { get; set; }
        public int ChatMessageImportFailure { get; set; }

        public int DocumentFolderExportSuccess { get; set; }
        public int DocumentFolderExportFailure { get; set; }
        public int DocumentFolderImportSuccess { get; set; }
        public int DocumentFolderImportFailure { get; set; }
        public int FolderExportSuccess { get; set; }
        public int FolderExportFailure { get; set; }
        public int FolderImportSuccess { get; set; }
        public int FolderImportFailure { get; set; }
        public int LinkParserExportSuccess { get; set; }
        public int LinkParserExportFailure { get; set; }
        public int LinkParserImportSuccess { get; set; }
        public int LinkParserImportFailure { get; set; }

        /// <summary>
        /// The link parser figures of all users; kept as one JSON value, which the platform's
        /// statistics readers fill (the counters above are the per-column values).
        /// </summary>
        [NotPersistable]
        public mireza.Migration.Core.TotalStats.LinkParserStatistics LinkParserStats { get; set; } = new mireza.Migration.Core.TotalStats.LinkParserStatistics();

        /// <summary>
        /// Formatted with "0.0%", so 3 successes out of 4 items gives "75.0%"; with no items the
        /// result is "0.0%" rather than a division by zero.
        /// </summary>
        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public string ExportSuccessPercentage
		{
			get
			{
				double percentage = 0;
				// The total spans only the kinds summed in TotalExportSuccess and
				// TotalExportFailure, so group member and chat message counts never affect these
				// percentages.
				long total = TotalExportSuccess + TotalExportFailure;
				if (total > 0)
				{
					percentage = TotalExportSuccess / (double)total;
				}
				return percentage.ToString("0.0%");
			}

		}
        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public string ExportFailurePercentage
		{
			get
			{
				double percentage = 0;
				long total = TotalExportSuccess + TotalExportFailure;
				if (total > 0)
				{
					percentage = TotalExportFailure / (double)total;
				}
				return percentage.ToString("0.0%");
			}

		}
        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public string ImportSuccessPercentage
		{
			get
			{
				double percentage = 0;
				long total = TotalImportSuccess + TotalImportFailure;
				if (total > 0)
				{
					percentage = TotalImportSuccess / (double)total;
				}
				return percentage.ToString("0.0%");
			}

		}
        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public string ImportFailurePercentage
		{
			get
			{
				double percentage = 0;
				long total = TotalImportSuccess + TotalImportFailure;
				if (total > 0)
				{
					percentage = TotalImportFailure / (double)total;
				}
				return percentage.ToString("0.0%");
			}
		}



        /// <summary>
        /// Adds eight int counters into a long. The sum itself runs in int arithmetic, so widening
        /// to long happens only after any overflow.
        /// </summary>
        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public long TotalExportSuccess
		{
			get { return this.EmailExportSuccess + this.AppointmentExportSuccess + this.ContactExportSuccess + this.GroupExportSuccess + this.DocumentExportSuccess + this.OtherExportSuccess + this.TaskExportSuccess + this.NoteExportSuccess; }
		}
        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public long TotalExportFailure
		{
			get { return this.EmailExportFailure + this.AppointmentExportFailure + this.ContactExportFailure + this.GroupExportFailure + this.DocumentExportFailure + this.OtherExportFailure + this.TaskExportFailure + this.NoteExportFailure; }

		}

        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public long TotalImportSuccess
		{
			get { return this.EmailImportSuccess + this.AppointmentImportSuccess + this.ContactImportSuccess + this.GroupImportSuccess + this.DocumentImportSuccess + this.OtherImportSuccess + this.TaskImportSuccess+ this.NoteImportSuccess; }
		}
        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public long TotalImportFailure
		{
			get { return this.EmailImportFailure + this.AppointmentImportFailure + this.ContactImportFailure + this.GroupImportFailure + this.DocumentImportFailure + this.OtherImportFailure + this.TaskImportFailure + this.NoteImportFailure; }
		}



		private readonly Configuration configuration;
		protected IDbAccess _dbAccess;


		/// <summary>
		/// Sends only the delta to the database rather than the in-memory value, so several
		/// instances that share a row add up instead of overwriting each other.
		/// </summary>
		private void IncrementItem(string field, long value)
		{
			_dbAccess.Increment(this, new Dictionary<string, long> { { field, value } });

		}
		public void UpdateItem(string field, object value)
		{
			_dbAccess.SaveSingleObject(this, field, value);

		}
		public void IncrementEmailExportSuccess()
		{
			// The in-memory field and the stored column are both bumped. The field reflects only
			// this process's increments until Load refreshes it from the database.
			this.EmailExportSuccess++;
			IncrementItem("EmailExportSuccess", 1);
		}

		public void IncrementAppointmentExportSuccess()
		{
			this.AppointmentExportSuccess++;
			IncrementItem("AppointmentExportSuccess", 1);
		}

		public void IncrementContactExportSuccess()
		{
			this.ContactExportSuccess++;
			IncrementItem("ContactExportSuccess", 1);
		}
		public void IncrementGroupExportSuccess()
		{
			this.GroupExportSuccess++;
			IncrementItem("GroupExportSuccess", 1);
		}
		public void IncrementGroupMemberExportSuccess()
		{
			this.GroupMemberExportSuccess++;
			IncrementItem("GroupMemberExportSuccess", 1);
		}
		public void IncrementChatMessageExportSuccess()
		{
			this.ChatMessageExportSuccess++;
			IncrementItem("ChatMessageExportSuccess", 1);
		}
		
		public void IncrementGroupMemberExportFailure()
		{
			this.GroupMemberExportFailure++;
			IncrementItem("GroupMemberExportFailure", 1);
		}
		public void IncrementChatMessageExportFailure()
		{
			this.ChatMessageExportFailure++;
			IncrementItem("ChatMessageExportFailure", 1);
		}
		
		public void IncrementGroupMemberImportSuccess()
		{
			this.GroupMemberImportSuccess++;
			IncrementItem("GroupMemberImportSuccess", 1);
		}
		public void IncrementChatMessageImportSuccess()
		{
			this.ChatMessageImportSuccess++;
			IncrementItem("ChatMessageImportSuccess", 1);
		}
		
		public void IncrementGroupMemberImportFailure()
		{
			this.GroupMemberImportFailure++;
			IncrementItem("GroupMemberImportFailure", 1);
		}
		public void IncrementChatMessageImportFailure()
		{
			this.ChatMessageImportFailure++;
			IncrementItem("ChatMessageImportFailure", 1);
		}


		public void IncrementSiteMetadataExportSuccess()
		{
			this.SiteMetadataExportSuccess++;
			IncrementItem("SiteMetadataExportSuccess", 1);
		}

		public void IncrementSiteMetadataImportSuccess()
		{
			this.SiteMetadataImportSuccess++;
			IncrementItem("SiteMetadataImportSuccess", 1);
		}

		public void IncrementSiteMetadataExportFailure()
		{
			this.SiteMetadataExportFailure++;
			IncrementItem("SiteMetadataExportFailure", 1);
		}

		public void IncrementSiteMetadataImportFailure()
		{
			this.SiteMetadataImportFailure++;
			IncrementItem("SiteMetadataImportFailure", 1);
		}

		public void IncrementOtherExportSuccess()
		{
			this.OtherExportSuccess++;
			IncrementItem("OtherExportSuccess", 1);
		}

		public void IncrementDocumentExportSuccess()
		{
			this.DocumentExportSuccess++;
			IncrementItem("DocumentExportSuccess", 1);
		}

		public void IncrementEmailExportFailure()
		{
			this.EmailExportFailure++;
			IncrementItem("EmailExportFailure", 1);
		}

		public void IncrementAppointmentExportFailure()
		{
			this.AppointmentExportFailure++;
			IncrementItem("AppointmentExportFailure", 1);
		}

		public void IncrementContactExportFailure()
		{
			this.ContactExportFailure++;
			IncrementItem("ContactExportFailure", 1);
		}
		public void IncrementGroupExportFailure()
		{
			this.GroupExportFailure++;
			IncrementItem("GroupExportFailure", 1);
		}

		public void IncrementOtherExportFailure()
		{
			this.OtherExportFailure++;
			IncrementItem("OtherExportFailure", 1);
		}

		public void IncrementDocumentExportFailure()
		{
			this.DocumentExportFailure++;
			IncrementItem("DocumentExportFailure", 1);
		}

		public void IncrementEmailImportSuccess()
		{
			this.EmailImportSuccess++;
			IncrementItem("EmailImportSuccess", 1);
		}

		public void IncrementAppointmentImportSuccess()
		{
			this.AppointmentImportSuccess++;
			IncrementItem("AppointmentImportSuccess", 1);
		}

		public void IncrementContactImportSuccess()
		{
			this.ContactImportSuccess++;
			IncrementItem("ContactImportSuccess", 1);
		}
		public void IncrementGroupImportSuccess()
		{
			this.GroupImportSuccess++;
			IncrementItem("GroupImportSuccess", 1);
		}

		public void IncrementOtherImportSuccess()
		{
			this.OtherImportSuccess++;
			IncrementItem("OtherImportSuccess", 1);
		}

		public void IncrementDocumentImportSuccess()
		{
			this.DocumentImportSuccess++;
			IncrementItem("DocumentImportSuccess", 1);
		}

		public void IncrementEmailImportFailure()
		{
			this.EmailImportFailure++;
			IncrementItem("EmailImportFailure", 1);
		}

		public void IncrementAppointmentImportFailure()
		{
			this.AppointmentImportFailure++;
			IncrementItem("AppointmentImportFailure", 1);
		}

		public void IncrementContactImportFailure()
		{
			this.ContactImportFailure++;
			IncrementItem("ContactImportFailure", 1);
		}
		public void IncrementGroupImportFailure()
		{
			this.GroupImportFailure++;
			IncrementItem("GroupImportFailure", 1);
		}

		public void IncrementOtherImportFailure()
		{
			this.OtherImportFailure++;
			IncrementItem("OtherImportFailure", 1);
		}

		public void IncrementDocumentImportFailure()
		{
			this.DocumentImportFailure++;
			IncrementItem("DocumentImportFailure", 1);
		}


        // Tasks
		public void IncrementTaskExportSuccess()
        {
			this.TaskExportSuccess++;
			IncrementItem("TaskExportSuccess", 1);
		}
        public void IncrementTaskExportFailure()
        {
            this.TaskExportFailure++;
            IncrementItem("TaskExportFailure", 1);
        }

        public void IncrementTaskImportSuccess()
        {
            this.TaskImportSuccess++;
            IncrementItem("TaskImportSuccess", 1);
        }

        public void IncrementTaskImportFailure()
        {
            this.TaskImportFailure++;
            IncrementItem("TaskImportFailure", 1);
        }

        // Notes
        public void IncrementNoteExportSuccess()
        {
            this.NoteExportSuccess++;
            IncrementItem("NoteExportSuccess", 1);
        }
        public void IncrementNoteExportFailure()
        {
            this.NoteExportFailure++;
            IncrementItem("NoteExportFailure", 1);
        }

        public void IncrementNoteImportSuccess()
        {
            this.NoteImportSuccess++;
            IncrementItem("NoteImportSuccess", 1);
        }

        public void IncrementNoteImportFailure()
        {
            this.NoteImportFailure++;
            IncrementItem("NoteImportFailure", 1);
        }

		/// <summary>
		/// Adds a byte amount rather than one; a negative amount lowers the stored total.
		/// </summary>
		public void IncrementSizeExported(long amount)
		{
			this.SizeExported += amount;
			IncrementItem("SizeExported", amount);
		}

		public void IncrementSizeImported(long amount)
		{
			this.SizeImported += amount;
			IncrementItem("SizeImported", amount);
		}

        /// <summary>
        /// Replaces the in-memory counters with the stored row for the all-zero id. The handle is
        /// recreated if missing, which happens on instances built by the parameterless constructor.
        /// </summary>
        public void Load()
		{
			if (_dbAccess==null)
			{
				_dbAccess = DbAccessFactory.Create(configuration, this.GetType(), null, true);
			}

			_dbAccess.Load(this, Guid.Empty.ToString());
		}
	}


#if LEGACY_CORE_003 // second copy of TotalStatisticsManager: 062 has the one callers use
	/// <summary>
	/// Holds one statistics instance per application name and merges the per-server snapshots kept
	/// in a Redis hash. The static dictionary and connection have no locking.
	/// </summary>
	public class TotalStatisticsManager
	{
		static  ConnectionMultiplexer connection;
		private static readonly Logger logger = LogManager.GetLogger("TotalStatisticsManager");

		private static readonly Dictionary<string, TotalStatistics> instances= new Dictionary<string, TotalStatistics>();
		/// <summary>
		/// Creates the instance lazily and does not load it, so its counters start at zero until
		/// Load runs.
		/// </summary>
		public static  TotalStatistics GetInstance(Configuration configuration)
		{
			if (!instances.ContainsKey(configuration.ApplicationName))
			{
				instances[configuration.ApplicationName] = new TotalStatistics(configuration);

			}
			return instances[configuration.ApplicationName];
		}

        public static TotalStatistics GetAndLoadInstance(Configuration configuration)
        {
			if (!instances.ContainsKey(configuration.ApplicationName))
			{
				instances[configuration.ApplicationName] = new TotalStatistics(configuration);

			}

			TotalStatistics totalStatistics = instances[configuration.ApplicationName];
			// In multi-server mode this returns a fresh merged object built from Redis instead of
			// the cached instance, so increments on the result are not persisted because it has no
			// database access.
			if (configuration.MultiServerMigration)
			{
				totalStatistics = GetStatisticsFromRedis(configuration);
			}
			else
			{
				totalStatistics.Load();
			}
			return totalStatistics;
		}


		public static void Clear(Configuration configuration)
		{
			// The Redis hash is deleted only when running in multi-server mode and not on the
			// slave side. Slaves reset only their local instance.
			if (configuration.MultiServerMigration && !configuration.SlaveSide)
			{
				ClearRedis(configuration);
			}

			// The reset applies only to application names already cached; a later GetInstance
			// creates a fresh instance anyway.
			if (instances.ContainsKey(configuration.ApplicationName))
			{
				instances[configuration.ApplicationName] = new TotalStatistics(configuration);
			}
		}

		private static void ClearRedis(Configuration configuration)
		{
			if (connection == null)
			{
				connection = RedisConnectionHelper.GetConnection(configuration, "RedisCacheForMultipleServerMigration");
			}
			IDatabase redisdatabase = connection.GetDatabase(RedisDatabase.Statistics);
			redisdatabase.KeyDelete(GetKey(configuration));
		}
		public static void SendTotalStatisticsToRedis(Configuration configuration, string slaveId)
		{

			if (connection == null)
			{
				connection = RedisConnectionHelper.GetConnection(configuration, "RedisCacheForMultipleServerMigration");
			}

			TotalStatistics totalStatistics = TotalStatisticsManager.GetInstance(configuration);
			totalStatistics.Load();

			IDatabase redisdatabase = connection.GetDatabase(RedisDatabase.Statistics);
			// Each server writes its loaded totals under its own slaveId field, so resending
			// replaces that server's snapshot instead of adding to it.
			RetryHelper.GetDefault().Execute(() => redisdatabase.HashSet(GetKey(configuration), slaveId, JsonConvert.SerializeObject(totalStatistics)), "SendTotalStatisticsToRedis");
		}

		private static string GetKey(Configuration configuration)
		{
			// The key is the application name plus "_Statistics", for example "App1_Statistics".
			return configuration.ApplicationName + "_Statistics";
		}
		public static TotalStatistics GetStatisticsFromRedis(Configuration configuration)
		{
			if (connection == null)
			{
				connection = RedisConnectionHelper.GetConnection(configuration, "RedisCacheForMultipleServerMigration");
			}

			IDatabase database = connection.GetDatabase(RedisDatabase.Statistics);
			TotalStatistics totalStatistics = new TotalStatistics();
			// Sums every server's snapshot field by field. An empty or missing hash yields all
			// zeros.
			foreach (HashEntry hashEntry in RetryHelper.GetDefault().Execute(() => database.HashGetAll(GetKey(configuration)), "GetUsersFromRedis"))
			{
				try
				{
					// The summed fields must match the counter properties. A property added to
					// TotalStatistics but not listed here is left out of the merged total.
					TotalStatistics perSlaveStatistics = JsonConvert.DeserializeObject<TotalStatistics>(hashEntry.Value);
					totalStatistics.AppointmentExportFailure += perSlaveStatistics.AppointmentExportFailure;
					totalStatistics.AppointmentExportSuccess += perSlaveStatistics.AppointmentExportSuccess;
					totalStatistics.AppointmentImportFailure += perSlaveStatistics.AppointmentImportFailure;
					totalStatistics.AppointmentImportSuccess += perSlaveStatistics.AppointmentImportSuccess;
					totalStatistics.ContactExportFailure += perSlaveStatistics.ContactExportFailure;
					totalStatistics.ContactExportSuccess += perSlaveStatistics.ContactExportSuccess;
					totalStatistics.ContactImportFailure += perSlaveStatistics.ContactImportFailure;
					totalStatistics.ContactImportSuccess += perSlaveStatistics.ContactImportSuccess;
					totalStatistics.DocumentExportFailure += perSlaveStatistics.DocumentExportFailure;
					totalStatistics.DocumentExportSuccess += perSlaveStatistics.DocumentExportSuccess;
					totalStatistics.DocumentImportFailure += perSlaveStatistics.DocumentImportFailure;
					totalStatistics.DocumentImportSuccess += perSlaveStatistics.DocumentImportSuccess;
					totalStatistics.EmailExportFailure += perSlaveStatistics.EmailExportFailure;
					totalStatistics.EmailExportSuccess += perSlaveStatistics.EmailExportSuccess;
					totalStatistics.EmailImportFailure += perSlaveStatistics.EmailImportFailure;
					totalStatistics.EmailImportSuccess += perSlaveStatistics.EmailImportSuccess;
					totalStatistics.GroupExportFailure += perSlaveStatistics.GroupExportFailure;
					totalStatistics.GroupExportSuccess += perSlaveStatistics.GroupExportSuccess;
					totalStatistics.GroupImportFailure += perSlaveStatistics.GroupImportFailure;
					totalStatistics.GroupImportSuccess += perSlaveStatistics.GroupImportSuccess;
					totalStatistics.NoteExportFailure += perSlaveStatistics.NoteExportFailure;
					totalStatistics.NoteExportSuccess += perSlaveStatistics.NoteExportSuccess;
					totalStatistics.NoteImportFailure += perSlaveStatistics.NoteImportFailure;
					totalStatistics.NoteImportSuccess += perSlaveStatistics.NoteImportSuccess;
					totalStatistics.OtherExportFailure += perSlaveStatistics.OtherExportFailure;
					totalStatistics.OtherExportSuccess += perSlaveStatistics.OtherExportSuccess;
					totalStatistics.OtherImportFailure += perSlaveStatistics.OtherImportFailure;
					totalStatistics.OtherImportSuccess += perSlaveStatistics.OtherImportSuccess;
					totalStatistics.TaskExportFailure += perSlaveStatistics.TaskExportFailure;
					totalStatistics.TaskExportSuccess += perSlaveStatistics.TaskExportSuccess;
					totalStatistics.TaskImportFailure += perSlaveStatistics.TaskImportFailure;
					totalStatistics.TaskImportSuccess += perSlaveStatistics.TaskImportSuccess;
					totalStatistics.GroupMemberExportSuccess += perSlaveStatistics.GroupMemberExportSuccess;
					totalStatistics.GroupMemberExportFailure += perSlaveStatistics.GroupMemberExportFailure;
					totalStatistics.GroupMemberImportSuccess += perSlaveStatistics.GroupMemberImportSuccess;
					totalStatistics.GroupMemberImportFailure += perSlaveStatistics.GroupMemberImportFailure;
					totalStatistics.ChatMessageExportSuccess += perSlaveStatistics.ChatMessageExportSuccess;
					totalStatistics.ChatMessageExportFailure += perSlaveStatistics.ChatMessageExportFailure;
					totalStatistics.ChatMessageImportSuccess += perSlaveStatistics.ChatMessageImportSuccess;
					totalStatistics.ChatMessageImportFailure += perSlaveStatistics.ChatMessageImportFailure;
					totalStatistics.SizeExported += perSlaveStatistics.SizeExported;
					totalStatistics.SizeImported += perSlaveStatistics.SizeImported;
				}
				catch (Exception e)
				{
					logger.Error(e, $"Error when updating {hashEntry.Name} with value {hashEntry.Value}");
					// One unreadable snapshot aborts the whole merge after logging, instead of
					// returning a partial total.
					throw;
				}
			}
			return totalStatistics;
		}

        public static void SaveStatisticsToSqlServer(Configuration configuration, TotalStatistics totalStatistics)
        {
			// The extra trailing flag passed here differs from the constructor's call; Save with
			// createIfNotExist inserts the row when it is absent.
			IDbAccess dbAccess = DbAccessFactory.Create(configuration, typeof(TotalStatistics), null, true, true);
			dbAccess.Save(totalStatistics, createIfNotExist: true);
        }
    }
#endif

}
