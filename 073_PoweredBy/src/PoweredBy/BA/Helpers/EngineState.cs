/*
 * Builds the installer's Model in layers: Burn engine variables first, then persisted settings
 * (with defaults for missing ports and user limits), then command-line variables, which win
 * because they are applied last. When settings flag an upgrade to PostgreSQL and a master is
 * already installed, Load first rebuilds the embedded connection string around the password from
 * the old one. Set pushes a finished Model back into Burn variables and splits its connection
 * string into host, port and password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mireza.Common;
using Npgsql;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Utilities;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA.Helpers;

internal class EngineState
{
	/// <summary>
	/// Fallback used when settings leave MaxUsersPerNode null, and also as the starting value in
	/// CreateNewModel.
	/// </summary>
	private const int MAX_USERS_PER_SECONDARY_DEFAULT = 20;
	
	/// <summary>
	/// Fallback ports for the four services, each used only when the matching settings value is
	/// null; a command-line value still overrides them.
	/// </summary>
	private const int PRIMARY_SERVICE_PORT_DEFAULT = 30061;
	private const int SECONDARY_SERVICE_PORT_DEFAULT = 30062;
	private const int LOG_SERVICE_PORT_DEFAULT = 30063;
	private const int SERVICE_CONTROLLER_PORT_DEFAULT = 30064;

	private readonly CustomBootstrapperApplication _ba;
	private readonly SettingsManager _settingsManager;

	public EngineState(CustomBootstrapperApplication ba, SettingsManager settingsManager)
	{
		_ba = ba;
		_settingsManager = settingsManager;
	}

	public Model Load()
	{
		// Returns the password from an old connection string, or empty when the string is blank,
		// has no password or fails to parse. A parse error is logged, not thrown, so the caller
		// falls back to a generated password.
		string GetPostgreSqlPassword(string sqlConnectionString)
		{
			var sqlPassword = string.Empty;
			try
			{
				if (!string.IsNullOrWhiteSpace(sqlConnectionString))
				{
					var connection = new NpgsqlConnectionStringBuilder(sqlConnectionString);
					if (!string.IsNullOrWhiteSpace(connection.Password))
					{
						sqlPassword = connection.Password;
					}
				}
			}
			catch (Exception ex)
			{
				SqlHelper.LogMessage(_ba.Engine, $"Parse sql connection string error: {ex.Message}", LogLevel.Standard);
			}

			return sqlPassword;
		}

		// The model starts from Burn variables; settings and the command line overwrite parts of
		// it below.
		var model = CreateNewModel();

		_settingsManager.Load();
		if (_settingsManager.Settings is null)
		{
			// When loading leaves Settings null, new settings are generated and the migration
			// branch is skipped.
			_settingsManager.GenerateNewSettings();
		}
		else if (_settingsManager.Settings.IsUpgradeFromSqlToPostgres && _settingsManager.Settings.MasterInstalled)
		{
			// The old embedded string's password is reused in the rebuilt string; only when none
			// can be read is a new one generated.
			var sqlServerPassword = GetPostgreSqlPassword(_settingsManager.Settings.SqlEmbeddedConnectionString);
			if (string.IsNullOrWhiteSpace(sqlServerPassword))
			{
				sqlServerPassword = SettingsManager.GeneratePassword();
			}

			var machineName = SettingsManager.GetMachineName();
			// Host is this machine's name, and both the embedded and the active connection string
			// get the rebuilt value, so an earlier ConnectionString is replaced.
			_settingsManager.Settings.EmbeddedConnectionString = $"Host={machineName};Username=poweredby;Password={sqlServerPassword};Database=poweredby;";
			_settingsManager.Settings.ConnectionString = _settingsManager.Settings.EmbeddedConnectionString;
		}

		_settingsManager.ApplyBackupSettings();

		model.EmbeddedConnectionString = _settingsManager.Settings.EmbeddedConnectionString;
		// Falls back to the embedded string when ConnectionString is null.
		model.SqlConnectionString = _settingsManager.Settings.ConnectionString ?? _settingsManager.Settings.EmbeddedConnectionString;
		model.MaxUsersPerSlave = _settingsManager.Settings.MaxUsersPerNode ?? MAX_USERS_PER_SECONDARY_DEFAULT;

		// Each port takes the saved value or its default, e.g. a null PrimaryServicePort gives
		// 30061.
		model.PrimaryServicePort = _settingsManager.Settings.PrimaryServicePort ?? PRIMARY_SERVICE_PORT_DEFAULT;
		model.SecondaryServicePort = _settingsManager.Settings.SecondaryServicePort ?? SECONDARY_SERVICE_PORT_DEFAULT;
		model.LogServicePort = _settingsManager.Settings.LogServicePort ?? LOG_SERVICE_PORT_DEFAULT;
		model.ServiceControllerPort = _settingsManager.Settings.ServiceControllerPort ?? SERVICE_CONTROLLER_PORT_DEFAULT;

		model.PersistDatabaseBackups = _settingsManager.Settings.PersistDatabaseBackups;
		// An empty saved folder keeps the model's existing DatabaseBackupFolder.
		if (!string.IsNullOrEmpty(_settingsManager.Settings.DatabaseBackupFolder))
		{
			model.DatabaseBackupFolder = _settingsManager.Settings.DatabaseBackupFolder;
		}

		if (!string.IsNullOrEmpty(_settingsManager.Settings.InstallPath))
		{
			// The saved path is first adapted to the bundle's bitness, then a fixed folder-name
			// segment, if present, is swapped for its replacement.
			model.InstallDir = SubstitutePath(_settingsManager.Settings.InstallPath, model.X64);
			if (model.InstallDir.Contains("RenriRex"))
			{
				model.InstallDir = model.InstallDir.Replace("RenriRex", "MelveVia");
			}
		}

		// Applied last so command-line values override both engine variables and saved settings.
		ProcessCommandLine(model);

		SqlHelper.LogMessage(_ba.Engine, $"Model values after ProcessCommandLine: {model}", LogLevel.Standard);

		return model;
	}

	public void Set(Model model)
	{
		// Each Model value goes into a Burn variable; false passes it as literal text rather than
		// a formatted string, and booleans become "True" or "False" through ToString.
		_ba.Engine.SetVariableString("InstallFolder", model.InstallDir, false);

		_ba.Engine.SetVariableString("INSTALLWEBAPP", model.InstallWebApp.ToString(), false);
		_ba.Engine.SetVariableString("INSTALLMASTER", model.InstallMaster.ToString(), false);
		_ba.Engine.SetVariableString("INSTALLSLAVE", model.InstallSlave.ToString(), false);
		_ba.Engine.SetVariableString("HOSTNAME", model.HostName, false);
		_ba.Engine.SetVariableString("MAXUSERSPERSLAVE", model.MaxUsersPerSlave.ToString(), false);

		_ba.Engine.SetVariableString("CONNECTIONSTRING", model.SqlConnectionString, false);
		// The builder splits the string so HOST, PORT and SQLPASSWORD can be set separately; a
		// string it cannot parse throws here, and PORT takes the builder's default when the string
		// names none.
		var connectionString = new NpgsqlConnectionStringBuilder(model.SqlConnectionString);
		_ba.Engine.SetVariableString("HOST", connectionString.Host, false);
		_ba.Engine.SetVariableString("PORT", connectionString.Port.ToString(), false);
		_ba.Engine.SetVariableString("SQLPASSWORD", connectionString.Password, false);
		_ba.Engine.SetVariableString("USEEXISTINGSQL", model.UseExistingSql.ToString(), false);
		_ba.Engine.SetVariableString("INSTALLATIONID", model.InstallationId, false);
		_ba.Engine.SetVariableString("ADMINEMAIL", model.AdminEmail, false);
		_ba.Engine.SetVariableString("ADMINPASSWORD", model.AdminPassword, false);

		_ba.Engine.SetVariableString("LAUNCHWEBAPP", model.LaunchWebApp.ToString(), false);

		_ba.Engine.SetVariableString("PRIMARYSERVICEPORT", model.PrimaryServicePort.ToString(), false);
		_ba.Engine.SetVariableString("SECONDARYSERVICEPORT", model.SecondaryServicePort.ToString(), false);
		_ba.Engine.SetVariableString("RESULTSLOGSSERVICEPORT", model.LogServicePort.ToString(), false);
		_ba.Engine.SetVariableString("SERVICECONTROLLERPORT", model.ServiceControllerPort.ToString(), false);
	}

	private string SubstitutePath(string originalPath, bool x64)
	{
		// Only a 32-bit bundle on a 64-bit OS needs rewriting; in every other case the path comes
		// back unchanged.
		if (!Environment.Is64BitOperatingSystem || x64)
		{
			return originalPath;
		}

		var x86Folder = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
		var x64Folder = Environment.GetEnvironmentVariable("ProgramW6432");
		// If either folder variable is missing the two folders can't be mapped, so nothing is
		// changed.
		if (x86Folder is null || x64Folder is null)
		{
			return originalPath;
		}

		// The trailing separator makes the prefix test match whole folder names: with ProgramW6432
		// 'C:\Program Files', 'C:\Program Files\App' becomes 'C:\Program Files (x86)\App', while
		// 'C:\Program FilesX\App' is left alone.
		x86Folder += Path.DirectorySeparatorChar;
		x64Folder += Path.DirectorySeparatorChar;
		if (!originalPath.StartsWith(x64Folder))
		{
			return originalPath;
		}

		return originalPath.Replace(x64Folder, x86Folder);
	}

	private Model CreateNewModel()
	{
		// A missing or unparseable LAUNCHWEBAPP leaves launchWebApp false; NOSQL counts as true
		// only when it parses as true.
		bool.TryParse(_ba.Engine.FormatString(_ba.Engine.GetVariableString("LAUNCHWEBAPP")), out var launchWebApp);
		var noSql = bool.TryParse(_ba.Engine.FormatString(_ba.Engine.GetVariableString("NOSQL")), out var noSqlResult) && noSqlResult;

		// Unlike the flags above, x64 goes through bool.Parse, so any value other than true or
		// false (in any case) throws. InstallFolder is passed through FormatString so variable
		// references in it are resolved.
		var model = new Model(_ba, noSql)
					{
						InstallDir = _ba.Engine.FormatString(_ba.Engine.GetVariableString("InstallFolder")),
						Version = VersionHelper.GetAppVersionString(),
						HostName = SettingsManager.GetMachineName(),
						PlannedAction = LaunchAction.Unknown,
						InstallationMode = InstallationMode.Unknown,
						BurnInstallationState = BurnInstallationState.Initializing,
						MaxUsersPerSlave = MAX_USERS_PER_SECONDARY_DEFAULT,
						X64 = bool.Parse(_ba.Engine.GetVariableString("x64")),
						LaunchWebApp = launchWebApp,
					};
		// Runs after the initializer, so SetBasicMode sees the filled-in model.
		_settingsManager.SetBasicMode(model);
		return model;
	}

	private void ProcessCommandLine(Model model)
	{
		// Keys match case-sensitively and unknown keys are ignored. A value that fails to parse is
		// skipped, leaving the value from settings in place.
		var commandLineVariables = GetCommandLineVariable();
		foreach (var pair in commandLineVariables)
		{
			switch (pair.Key)
			{
				case "InstallFolder":
					model.InstallDir = pair.Value;
					break;

				// A supplied connection string implies an existing database and leaves basic mode;
				// a USEEXISTINGSQL pair processed later can still overrule the flag.
				case "CONNECTIONSTRING":
					model.SqlConnectionString = pair.Value;
					model.UseExistingSql = true;
					model.IsBasicMode = false;
					break;

				case "USEEXISTINGSQL":
					if (!bool.TryParse(pair.Value, out var useExistingSql))
					{
						continue;
					}

					model.UseExistingSql = useExistingSql;
					break;

				// INSTALLMASTER also sets InstallWebApp, so when both it and INSTALLWEBAPP are
				// given, whichever is processed later decides InstallWebApp.
				case "INSTALLMASTER":
					if (!bool.TryParse(pair.Value, out var installMaster))
					{
						continue;
					}

					model.InstallWebApp = installMaster;
					model.InstallMaster = installMaster;
					model.IsBasicMode = false;

					break;

				case "INSTALLSLAVE":
					if (!bool.TryParse(pair.Value, out var installSlave))
					{
						continue;
					}

					model.InstallSlave = installSlave;
					model.IsBasicMode = false;
					break;

				case "ADMINEMAIL":
					model.AdminEmail = pair.Value;
					break;

				case "ADMINPASSWORD":
					model.AdminPassword = pair.Value;
					break;

				case "MAXUSERSPERSLAVE":
					if (!int.TryParse(pair.Value, out var maxUsersPerSlave))
					{
						continue;
					}

					model.MaxUsersPerSlave = maxUsersPerSlave;
					break;

				case "INSTALLWEBAPP":
					if (!bool.TryParse(pair.Value, out var installWebApp))
					{
						continue;
					}

					model.InstallWebApp = installWebApp;
					break;

				case "LAUNCHWEBAPP":
					if (!bool.TryParse(pair.Value, out var launchWebApp))
					{
						continue;
					}

					model.LaunchWebApp = launchWebApp;
					break;

				case "PRIMARYSERVICEPORT":
					if (!int.TryParse(pair.Value, out var primaryServicePort))
					{
						continue;
					}

					model.PrimaryServicePort = primaryServicePort;
					break;

				case "SECONDARYSERVICEPORT":
					if (!int.TryParse(pair.Value, out var secondaryServicePort))
					{
						continue;
					}

					model.SecondaryServicePort = secondaryServicePort;
					break;

				case "RESULTSLOGSSERVICEPORT":
					if (!int.TryParse(pair.Value, out var logServicePort))
					{
						continue;
					}

					model.LogServicePort = logServicePort;
					break;

				case "SERVICECONTROLLERPORT":
					// Same rule as the cases above, written as a positive test: an unparseable
					// value leaves the port unchanged.
					if (int.TryParse(pair.Value, out var serviceControllerPort))
					{
						model.ServiceControllerPort = serviceControllerPort;
					}
					break;
			}
		}
	}

	/// <summary>
	/// An empty dictionary stands in for a missing result, so ProcessCommandLine needs no null
	/// check; ToDictionary throws if two entries share a key.
	/// </summary>
	private Dictionary<string, string> GetCommandLineVariable()
	{
		var parsedCommand = _ba.BootstrapperCommand.ParseCommandLine();
		return parsedCommand?.Variables is null
					   ? new Dictionary<string, string>()
					   : parsedCommand.Variables.ToDictionary(x => x.Key, x => x.Value);
	}
}
