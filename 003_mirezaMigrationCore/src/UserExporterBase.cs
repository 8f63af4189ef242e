/*
 * Runs one user's migration from export to import and reports a ResultStatus. Process sets the
 * shared _user and reloads saved skip ids when auto-restart is on. It then clears caches, gets
 * statistics, validates the user and notifies the license verifier. Next it builds a monitor and
 * calls the subclass's ProcessAccount, once or once per matching source. Every exception becomes a
 * Failed, Stopped or license status. The finally block records the result and timing, lets the
 * monitor post-process and clears caches again.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;

using mireza.Common;
using mireza.Migration.Core.PlatformHelpers;
using mireza.Migration.Core.PlatformHelpers.Export;
using mireza.Migration.Core.PlatformHelpers.Import;
using System.Linq;

using System.IO;

namespace mireza.Migration.Core
{
	public abstract class UserExporterBase : IUserExporter
	{
		/// <summary>
		/// Shared by every instance and used by Process unconditionally, so it must be assigned
		/// before Process runs.
		/// </summary>
		protected static NLog.Logger _logger;
		/// <summary>
		/// Set at the start of Process; EnsureSkipItemsSaved reads its ImportName, so that
		/// assignment has to come first.
		/// </summary>
		protected UserConfiguration _user;
		/// <summary>
		/// Assigned in Process after the license notification; DequeueAccount and CheckStatistics
		/// do nothing while it is null.
		/// </summary>
		protected IImportMonitor _monitor;
		protected Configuration _configuration;

		/// <summary>
		/// Called once per matching export object in multiple-source mode, otherwise once; the
		/// export name on _user and the statistics is set before each call.
		/// </summary>
		protected abstract void ProcessAccount(UserStatistics statistics);
		/// <summary>
		/// Runs before the monitor exists; an exception here ends the user through the generic
		/// catch.
		/// </summary>
		protected abstract void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics);

		protected UserExporterBase(Configuration configuration)
		{
			_configuration = configuration;
		}

		/// <summary>
		/// Maps skip id to saved value; static, so all exporters in the process read and write the
		/// same map.
		/// </summary>
		public static Dictionary<string, string> SkipsIds = new Dictionary<string, string>();

		private IImportMonitor GetMonitor(UserStatistics s)
		{
			return ImportMonitorFactory.GetMonitor(_configuration, _configuration.MigrationPlatformImport, _user, s);
		}

		/// <summary>
		/// Step order matters: statistics are obtained early so the catch blocks can record a
		/// failure on them.
		/// </summary>
		public virtual ResultStatus Process(UserConfiguration user)
		{
			_user = user;
			var identifier = _user.ImportName;

			// This runs outside the try, so an exception while loading skip items leaves Process
			// with no status update and no finally cleanup.
			if (_configuration.AutoRestartCrashedUsers)
			{
				EnsureSkipItemsSaved();
			}

			ResultStatus r = ResultStatus.Successful;
			UserStatistics userStatistics = null;
			var start = DateTime.UtcNow;

			try
			{
				// Passing true also clears the document record, centralised object, failure and
				// history caches; the finally block passes false.
				ClearImportCache(user, true);

				// If this throws, userStatistics stays null and the null-conditional status
				// updates below are skipped.
				userStatistics = StatisticsManager.GetUserStatistics(_configuration, identifier);
				userStatistics.ExportStartTime = start.ToString();

				// Throws when nothing is selected, which the generic catch turns into an Error
				// result.
				CheckProcessUser(_user);

				CheckProceedPlatformMigration(_user, userStatistics);

				_logger.Info("**************************************************");
				_logger.Info("Version: {0} ({1})", mireza.Common.VersionHelper.GetAppVersionString(), PlatformHelper.ExecutingAs64Bit() ? "x64" : "x86");
				_logger.Info("Export Start: {0}", start);
				_logger.Info("OS: {0}", System.Environment.OSVersion);
				_logger.Info("Export Platform: {0}", _configuration.MigrationPlatform);
				_logger.Info("Export Domain: {0}", _configuration.ExportDomain);
                _logger.Info("Import Platform: {0}", _configuration.MigrationPlatformImport);
                _logger.Info("Import Domain: {0}", _configuration.ImportDomain);
                _logger.Info("Import User: {0}", _user.ImportName);
				_logger.Info("**************************************************");

				var serverLicenseVerifier = new ServerLicenseVerifier();
				serverLicenseVerifier.UserMigrationStarting(
					_configuration.LicenseKey,
					_user.ImportName,
					_configuration.MigrationPlatform,
					_configuration.MigrationPlatformImport,
					user.ExportObjectType,
					user.ObjectType,
					WorkerOptions.IsDesktop);

				_monitor = GetMonitor(userStatistics);

				userStatistics.UpdateStatus("Export Started", MigrationState.InProgress);

				userStatistics.UpdateStatus("Import Started", MigrationState.InProgress);

				if (_configuration.IsMultipleSourceAllowed)
				{
					// Rows match on import name ignoring case, with ProcessUser set and their own
					// ExportObjectType equal to their ObjectType; the query is deferred, so Any,
					// Count and OrderBy each scan the list again.
					var similarExportObjects = _configuration
						.UserConfigurations
						.Where(i => string.Equals(i.ImportName, user.ImportName, StringComparison.OrdinalIgnoreCase) && i.ProcessUser && i.ExportObjectType == i.ObjectType);

					// When no row matches, no account is processed and the user ends as failed.
					if (similarExportObjects.Any())
					{
						_logger.Trace(string.Format("Multiple Source is TRUE: There {0} {1} export object(s) that related to import user.", similarExportObjects.Count(), user.ImportName));
						// Ordering by ExportName fixes the processing order. Each pass points
						// _user, the monitor's user, the log context and the statistics at the
						// current source, which stays in place after the loop.
						foreach (var similarExportObject in similarExportObjects.OrderBy(i => i.ExportName))
						{
							_logger.Trace("Multiple Source is TRUE: Processing export object " + similarExportObject.ExportName + " for import " + similarExportObject.ImportName + "...");
							_user.ExportName = similarExportObject.ExportName;
							_monitor.User.ExportName = similarExportObject.ExportName;

							NLogContext.SetExportUserNameGlobalContext(similarExportObject.ExportName);
							userStatistics.UserExportName = similarExportObject.ExportName;
							ProcessAccount(userStatistics);

							_logger.Trace("Multiple Source is TRUE: Processing export object " + similarExportObject.ExportName + " for import " + similarExportObject.ImportName + " has finished.");
						}
						_logger.Trace("Multiple Source is Completed " + user.ImportName);
					}
					else
					{
						throw new Exception("No export object with matching object type to migrate for import user " + user.ImportName);
					}
				}
				else
				{
					userStatistics.UserExportName = _user.ExportName;
					ProcessAccount(userStatistics);
				}

				// The monitor is told the export is complete before the success status is
				// computed.
				CheckStatistics(userStatistics);

				r = UserStatistics.SetMigrationStatusSuccess(_configuration, userStatistics, _logger);
			}
			catch (LicenseException lex)
			{
				string msg = "Please contact support. " + lex.Message;      // do not move the Please contact support.
				_logger.Error(lex, "license is not valid or empty");
				userStatistics?.UpdateStatus(msg, MigrationState.Failed);
				r = ResultStatus.Error;
			}
			catch (Exception ex)
			{
				// While the global stop flag is set, any exception is reported as a user stop, not
				// a failure.
				if (mireza.Common.Controller.Stop)
				{
					_logger.Warn("Stoping Worker on User Export");
					userStatistics?.UpdateStatus("Stopped by User", MigrationState.Stopped);
					r = ResultStatus.Stoped;
				}
				else
				{
					// The inner exception's message is preferred; for a wrapper whose inner
					// message is "timeout", err becomes "timeout", with any web response body
					// added after " - ".
					var err = string.Empty;
					if (ex.InnerException != null)
					{
						err = ex.InnerException.Message;

					}
					else
					{
						err = ex.Message;
					}

					var webResponse = ex.GetWebExceptionResponse();
					if (!string.IsNullOrEmpty(webResponse))
					{
						err += " - " + webResponse;
					}


					_logger.Error(ex, $"User Export Failed {err}");
					userStatistics?.UpdateStatus("Please contact support. " + err, MigrationState.Failed);
					r = ResultStatus.Error;
				}
			}
			finally
			{
				// The result is stored on every outcome, including Error and Stoped.
				if (userStatistics != null)
				{
					userStatistics.ResultStatus = r;
				}

				// Post-processing runs on every path, with null statistics when GetUserStatistics
				// failed.
				DequeueAccount(userStatistics);

				var end = DateTime.UtcNow;
				_logger.Info($"Export Finish {end}");
				var ts = end.ToUniversalTime() - start.ToUniversalTime();
				_logger.Info($"Duration {ts}");
				if (userStatistics != null)
				{
					userStatistics.ExportEndTime = end.ToString();
					userStatistics.ExportDuration = ts.ToString();
				}

				// Passing false clears only the data and object caches, leaving the four extra
				// caches from the start in place.
				ClearImportCache(user, false);

				MemoryUtils.FlushMemory(true);
			}

			return r;
		}

		/// <summary>
		/// Any error is caught and logged as a warning, so cleanup cannot change the result; an
		/// exception partway through skips the remaining steps, including the temp file delete.
		/// </summary>
		private void ClearImportCache(UserConfiguration user, bool v)
		{
			try
			{
				CacheCleaner.CleanupNamedCacheFiles(_configuration.StorageContext.Database.GetDataLocation(_configuration.ApplicationName, user.ImportName), user.ImportName);
				CacheCleaner.CleanupNamedCacheFiles(_configuration.StorageContext.Database.GetObjectCacheLocation(_configuration.ApplicationName, user.ImportName), user.ImportName);
				if (v)
				{
					CacheCleaner.CleanupNamedCacheFiles(_configuration.StorageContext.Database.GetDocumentRecordCacheLocation(_configuration.ApplicationName, user.ImportName), user.ImportName, true);
					CacheCleaner.CleanupNamedCacheFiles(_configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(_configuration.ApplicationName, user.ImportName), user.ImportName, true);
					CacheCleaner.CleanupNamedCacheFiles(_configuration.StorageContext.Database.GetItemResultFailureCacheLocation(_configuration.ApplicationName, user.ImportName), user.ImportName, true);
					CacheCleaner.CleanupNamedCacheFiles(_configuration.StorageContext.Database.GetHistoryCacheLocation(_configuration.ApplicationName, user.ImportName), user.ImportName, true);
				}

				System.IO.File.Delete(_configuration.StorageContext.Database.GetTempNsfLocation(_configuration.ApplicationName, user.ImportName));
			}
			catch (Exception e)
			{
				_logger.Warn("Unable to clear cache", e.Message);
			}
		}

		private void EnsureSkipItemsSaved()
		{
			// After a restart with a skip id, an entry with an empty value is saved first, so the
			// load below includes it.
			if (WorkerOptions.IsRestarted && !string.IsNullOrEmpty(WorkerOptions.SkipId))
			{
				var restartNotice = new InternalSkipItem(_configuration, _user.ImportName, WorkerOptions.SkipId)
				{
					Value = ""
				};

				restartNotice.Save(true);
			}

			// Reads every entry under the skip-item prefix for this import user and wraps each id;
			// Load then fills in the Value.
			var skipItems = DbAccessFactory
				.Create(_configuration, typeof(InternalSkipItem), _user.ImportName, true, false)
					.GetEntries(InternalSkipItem.RowKeyPrefix, _user.ImportName).Select(i => new InternalSkipItem(_configuration, _user.ImportName, i.Id));

			foreach (var entry in skipItems)
			{
				entry.Load();
				// SkipsIds is static and shared; an id that is already present, for example when a
				// second user in the same process loads the same id, takes the latest value.
				SkipsIds[entry.Id] = entry.Value;
				_logger.Info(string.Format("    SkipId '{0}' loaded.", entry.Id));
			}
		}

		private static void CheckProcessUser(UserConfiguration i)
		{
			// && binds tighter than ||: the user fails when ProcessUser is false, or when every
			// content flag is off and the type is not a group, team, unified group or distribution
			// list. For example, ProcessUser true with all flags off and type Group passes.
			if (!i.ProcessUser ||
						!i.ProcessCalendar &&
						!i.ProcessContacts &&
						!i.ProcessDocuments &&
						!i.ProcessMail &&
						!i.ProcessSites &&
						!i.ProcessTasks &&
						!i.ProcessNotes &&
						!i.ProcessChannels && // Teams Channels
						i.ExportObjectType != UserType.Group &&
						i.ExportObjectType != UserType.MicrosoftTeam &&
						i.ExportObjectType != UserType.UnifiedGroup &&
						i.ExportObjectType != UserType.DistributionList)
			{
				throw new Exception("Nothing to migrate in process user, mail, documents, calendar, contacts");
			}
		}

		private void DequeueAccount(UserStatistics i)
		{
			if (_monitor != null)
			{
				_monitor.PostProcess(i);
			}
		}

		private void CheckStatistics(UserStatistics i)
		{
			if (_monitor != null)
			{
				_monitor.PostExportComplete(i);
			}
		}
	}
}
