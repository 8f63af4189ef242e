/*
 * Holds the installation settings and run state shared by the bootstrapper UI. The constructor
 * fixes a fresh GUID installation id, Postgres port 5432 and a FailedPackage of "Unknown"; callers
 * set the remaining values. BundleInfo is read from the bootstrapper on first use and cached.
 * ToString renders a chosen subset of the settings as "Name : value" lines and masks the password
 * in the SQL connection string.
 */
using System.Text;
using System.Text.RegularExpressions;
using mireza.Common;
using PoweredBy.BA.Enums;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA
{
	public class Model
	{
		/// <summary>
		/// Cache for BundleInfo, null until the first read.
		/// </summary>
		private IBundleInfo _bundleInfo;
		
		public int PostgreServerPort { get; set; }
		public bool PersistDatabaseBackups { get; set; } = true;
		public string DatabaseBackupFolder { get; set; } = @"C:\ProgramData\Northwind Systems\Postgres-Backup";
		
		public Model(CustomBootstrapperApplication bootstrapper, bool noSql)
		{
			this.Bootstrapper = bootstrapper;
            this.NoSql = noSql;
            
			this.InstallationId = System.Guid.NewGuid().ToString();
			this.PostgreServerPort = 5432;
			this.FailedPackage = "Unknown";
		}
		
		public CustomBootstrapperApplication Bootstrapper { get; private set; }
		public IBootstrapperCommand Command { get { return Bootstrapper.BootstrapperCommand; } }
		public IEngine Engine { get { return Bootstrapper.Engine; } }
		public int FinalResult { get; set; }
		/// <summary>
		/// If the bootstrapper returns null, nothing is cached and the next access asks the
		/// bootstrapper again.
		/// </summary>
		public IBundleInfo BundleInfo { get { return _bundleInfo ?? (_bundleInfo = this.Bootstrapper.BundleInfo); } }
		public LaunchAction PlannedAction { get; set; }
		public string InstallDir { get; set; }
		public bool IsBasicMode { get; set; }
		public int MaxUsersPerSlave { get; set; }
		public bool InstallWebApp { get; set; }
		public bool NoSql { get; private set; }
		public bool InstallMaster { get; set; }
		public bool InstallSlave { get; set; }
		public bool UseExistingSql { get; set; }
		public string SqlConnectionString { get; set; }
		public string EmbeddedConnectionString { get; set; }
		public InstallationMode InstallationMode { get; set; }
		public UpgradeScenario UpgradeScenario { get; set; }
		public string AdminEmail { get; set; }
		public string AdminPassword { get; set; }
		public string PasswordHash { get; set; }
		public string HostName { get; set; }
		public string Version { get; set; }
		public BurnInstallationState BurnInstallationState { get; set; }
		public string LogFile { get; set; }
		public bool X64 { get; set; }
		public string InstallationId { get; private set; }
		public string FailedPackage { get; set; }
		public string ErrorMessage { get; set; }
		public bool LaunchWebApp { get; set; }
		public int PrimaryServicePort { get; set; }
		public int SecondaryServicePort { get; set; }
		public int LogServicePort { get; set; }
		public int ServiceControllerPort { get; set; }
		public bool ConnectToExistingPostgreServer { get; set; }
		public string PostgreServerName { get; set; }
		public string PostgreDatabaseName { get; set; }
		public string PostgreUsername { get; set; }
		public string PostgrePassword { get; set; }

		/// <summary>
		/// A PostgreSQL connection string's password: a quoted value whole (as a connection string
		/// builder quotes one with ';'), else the value up to the next ";" or the end. The logged
		/// settings and the log report's registry dump mask it.
		/// </summary>
		internal static readonly Regex PostgrePasswordRegex = new Regex("Password=((\"[^\"]*\")+|('[^']*')+|[^;]*)");

		/// <summary>
		/// Only the listed settings are written; AdminPassword, PasswordHash and PostgrePassword
		/// never appear in the output.
		/// </summary>
		public override string ToString()
		{
			// Null or whitespace input is returned unchanged; masking applies only for PostgreSQL,
			// which is the only provider passed below.
			string HideConnectionStringPassword(string connectionString, DatabaseProvider provider)
			{
				var result = connectionString;
				if (!string.IsNullOrWhiteSpace(result) && provider == DatabaseProvider.PostgreSQL)
				{
					// For "Host=h;Password=p;Database=d" the output is
					// "Host=h;Password=*****;Database=d", wherever the Password key appears.
					result = PostgrePasswordRegex.Replace(connectionString, "Password=*****");
				}
				return result;
			}
			
			// Lines come out in the fixed order below, each ended by AppendLine's newline.
			var sb = new StringBuilder();
			
			sb.AppendLine($"InstallDir : {InstallDir}");
			
			sb.AppendLine($"InstallWebApp : {InstallWebApp}");
			sb.AppendLine($"InstallMaster : {InstallMaster}");
			
			sb.AppendLine($"HostName : {HostName}");
			// A quoted value is masked whole: "Password='a;b';Host=h" becomes
			// "Password=*****;Host=h".
			sb.AppendLine($"SqlConnectionString : {HideConnectionStringPassword(SqlConnectionString, DatabaseProvider.PostgreSQL)}");
			sb.AppendLine($"UseExistingSql : {UseExistingSql}");
			
			sb.AppendLine($"InstallationId : {InstallationId}");
			
			sb.AppendLine($"AdminEmail : {AdminEmail}");
			
			sb.AppendLine($"LaunchWebApp : {LaunchWebApp}");
			sb.AppendLine($"PrimaryServicePort : {PrimaryServicePort}");
			sb.AppendLine($"SecondaryServicePort : {SecondaryServicePort}");
			sb.AppendLine($"LogServicePort : {LogServicePort}");
			sb.AppendLine($"ServiceControllerPort : {ServiceControllerPort}");

			return sb.ToString();
		}
	}
}
