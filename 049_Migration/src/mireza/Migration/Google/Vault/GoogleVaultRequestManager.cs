/*
 * Coordinates Vault matter cleanup and Vault requests for one import user and one export email,
 * sitting between callers, the Vault service wrapper and the matter database access. Cleanup reads
 * the user's stored matters, first from the Google-side store and then from the local store. It
 * checks each matter against Vault and removes only those still open. Calls routed through
 * ExecuteRequest first take semaphore locks of the given request type. A small wrapper then
 * unpacks VaultRequestData into service arguments, and afterwards each lock is handed to its
 * timer, whether the call succeeded or failed.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Google.Apis.Vault.v1.Data;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.Vault
{
    using Export = global::Google.Apis.Vault.v1.Data.Export;
	public partial class GoogleVaultRequestManager : IGoogleVaultRequestManager
	{
		private static readonly Logger logger = LogManager.GetLogger( "VaultRequestManager" );

		private readonly Configuration _configuration;

		private readonly string _importUserId;

		private readonly string _exportUserEmail;

		private readonly IGoogleVaultService _vaultService;

		private readonly IGoogleVaultDbAccess _dbAccess;

		private readonly IVaultSemaphoreManager _vaultSemaphoreManager;

		public GoogleVaultRequestManager( Configuration configuration, string importUserId, string exportUserEmail, IGoogleVaultService vaultService, IGoogleVaultDbAccess dbAccess, IVaultSemaphoreManager vaultSemaphoreManager )
		{
			ThrowIf.Argument.IsNull( configuration , "configuration" );
			ThrowIf.Argument.IsEmpty( importUserId, "importUserId" );
			ThrowIf.Argument.IsEmpty( exportUserEmail, "exportUserEmail" );
			ThrowIf.Argument.IsNull( vaultService, "vaultService" );
			ThrowIf.Argument.IsNull( dbAccess, "dbAccess" );

			this._configuration = configuration;
			this._importUserId = importUserId;
			this._exportUserEmail = exportUserEmail;
			this._vaultService = vaultService;
			this._dbAccess = dbAccess;
			_vaultSemaphoreManager = vaultSemaphoreManager;
		}

		#region IGoogleVaultRequestManager members

		/// <summary>
		/// Runs the same cleanup twice with different query and delete delegates: first against the
		/// matters recorded as Google objects, then against the local database copies. A failure in
		/// the first pass is swallowed inside DeleteMattersForUserBase, so the local pass still
		/// runs.
		/// </summary>
		public void DeleteExistingMattersAndExportsForUser()
		{
			Func<string, IEnumerable<InternalMatter>> executeMatterQueryDelegate = this._dbAccess.GetMatters;
			Action<string, string> deleteMatterDelegate = this._dbAccess.DeleteMatter;
			DeleteMattersForUserBase( executeMatterQueryDelegate, deleteMatterDelegate, "google" );

			executeMatterQueryDelegate = this._dbAccess.GetMattersInLocalDb;
			deleteMatterDelegate = this._dbAccess.DeleteMatterInLocalDb;
			DeleteMattersForUserBase( executeMatterQueryDelegate, deleteMatterDelegate, "local" );
		}

		public InternalMatter CreateMatter( string identifier, VaultExportSearchQuery exportQuery )
		{
			ThrowIf.Argument.IsEmpty( identifier, "identifier" );
			ThrowIf.Argument.IsNull( exportQuery, "exportQuery" );

			return this.CreateMatterAndExport( identifier, exportQuery );
		}

		/// <summary>
		/// Reads the export straight from the service without going through ExecuteRequest, so no
		/// semaphore lock is taken for this call.
		/// </summary>
		public Export GetExport( string matterId, string exportId )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );
			ThrowIf.Argument.IsEmpty( exportId, "exportId" );

			return this._vaultService.GetExport( matterId, exportId );
		}

		public void TestConnection()
		{
			this._vaultService.TestConnection();
		}

		#endregion
		#region private functions

		/// <summary>
		/// The query delegate receives the import user id. Each returned matter is looked up in
		/// Vault by its MatterId, and the delete delegate is called with the record's Id and the
		/// import user id only when Vault reports the matter as OPEN. Matters that are missing or
		/// not open are left in the store. Any exception, including one from a single lookup, ends
		/// the loop and is logged as a warning rather than thrown, so later matters in the list are
		/// skipped.
		/// </summary>
		private void DeleteMattersForUserBase( Func<string, IEnumerable<InternalMatter>> executeMatterQueryDelegate, Action<string, string> deleteMatterDelegate, string objectType )
		{
			try
			{
				// ToList runs the query once up front, so the count can be logged and the loop
				// does not enumerate the query again.
				List<InternalMatter> lstUserMatters = executeMatterQueryDelegate.Invoke( this._importUserId ).ToList();
				logger.Trace( "found {0} matter(s) in {2} database for user '{1}' to be deleted!", lstUserMatters.Count, this._importUserId, objectType );

				foreach( InternalMatter matter in lstUserMatters )
				{
					Matter googleMatter = this.GetMatter( matter.MatterId );

					if( googleMatter != null && googleMatter.State == "OPEN" )
					{
						logger.Trace( "Closing matter '{0}'...", googleMatter.Name );
						deleteMatterDelegate.Invoke( matter.Id, this._importUserId );
						logger.Trace( "...Closed matter '{0}'", googleMatter.Name );
					}
				}
			}
			catch( Exception ex )
			{
				logger.Warn( ex, "an exception occured getting {1} from database for user {0}.", this._exportUserEmail );
			}
		}

		/// <summary>
		/// Wraps one Vault call in the semaphore protocol. Locks of the requested type are fetched
		/// first. With any datastore method other than None an empty list counts as failure, while
		/// with None an empty list is accepted and the call runs without locks. Locks are not
		/// released here directly; they are handed to timers, through StartTimer after success or
		/// through each lock's timer after failure. Every exception, including the semaphore
		/// failure, is logged once by the outer catch and rethrown.
		/// </summary>
		private T ExecuteRequest<T>( VaultRequestType requestType, Func<VaultRequestData, T> executeRequest, VaultRequestData requestData )
		{
			ThrowIf.Argument.IsNull( executeRequest, "executionMethod" );
			ThrowIf.Argument.IsNull( requestData, "requestData" );

			try
			{
				logger.Trace( "looking for vault semaphore of type '{0}' for user '{1}' in database using '{2}'", requestType, requestData.UserIdentifier, this._configuration.GoogleVaultSemaphoreDatastoreMethod );

				List<string> lockIds = this._vaultSemaphoreManager.GetSemaphoreLocks( requestType );

				if( lockIds == null || ( this._configuration.GoogleVaultSemaphoreDatastoreMethod != GoogleVaultSemaphoreDatastoreMethod.None && lockIds.Count == 0 ) )
				{
					logger.Error( "failed to get semaphore of type '{0}'!", requestType );
					throw new GoogleVaultExportException( "get semaphore failed." );
				}

				try
				{
					logger.Trace( "executing request for user '{0}', request type '{1}', semaphore count '{2}'", requestData.UserIdentifier, requestType, lockIds.Count );

					// Timers start only after the request has returned, so the timer period is
					// counted from the end of the call, not from when the locks were taken.
					T result = executeRequest.Invoke( requestData );

					foreach( string lockId in lockIds )
					{
						this._vaultSemaphoreManager.StartTimer( lockId );
					}

					return result;
				}
				catch( Exception )
				{
					foreach( string lockId in lockIds )
					{
						VaultSemaphoreTimer timer = this._vaultSemaphoreManager.GetTimer( lockId );
						// On failure a timer is started only for locks whose timer has not started
						// yet, and a null timer is skipped. If starting the timer throws, the lock
						// is released directly instead.
						if( timer != null && !timer.HasTimer )
						{
							try
							{
								timer.Start();
							}
							catch
							{
								timer.ReleaseLock();
							}
						}
					}
					// The bare throw keeps the original stack trace for the outer catch to log.
					throw;
				}
			}
			catch( Exception ex )
			{
				logger.Error( ex, "failed to execute request for '{0}' with request type '{1}': {2}", requestData.UserIdentifier, requestType, ex.Message );
				throw;
			}
		}

		/// <summary>
		/// The user identifier is passed as the matter name, and the JSON form of the export query
		/// is passed as its description.
		/// </summary>
		private Matter CreateMatter( VaultRequestData requestData )
		{
			return this._vaultService.CreateMatter( requestData?.UserIdentifier, JsonConvert.SerializeObject( requestData?.ExportQuery ) );
		}

		private Matter CloseMatter( VaultRequestData requestData )
		{
			return this._vaultService.CloseMatter( requestData?.MatterId );
		}

		private Matter DeleteMatter( VaultRequestData requestData )
		{
			return this._vaultService.DeleteMatter( requestData?.MatterId );
		}

		private string CreateExport( VaultRequestData requestData )
		{
			return this._vaultService.CreateExport( requestData?.MatterId, requestData?.ExportQuery );
		}

		/// <summary>
		/// Returns true only to fit the Func&lt;VaultRequestData, T&gt; shape that ExecuteRequest
		/// expects. A failed delete throws rather than returning false.
		/// </summary>
		private bool DeleteExport( VaultRequestData requestData )
		{
			this._vaultService.DeleteExport( requestData?.MatterId, requestData?.ExportId );
			return true;
		}

		/// <summary>
		/// HoldData.HoldId is passed in the service's account position and HoldName as the hold
		/// name. HoldData's dates are non-nullable, so the DateTime.UtcNow fallbacks apply only
		/// when requestData or HoldData is null.
		/// </summary>
		private Hold CreateMailHold( VaultRequestData requestData )
		{
			return this._vaultService.CreateMailHold( requestData?.MatterId, requestData?.HoldData?.HoldId, requestData?.HoldData?.HoldName,
								requestData?.HoldData?.Corpus, requestData?.HoldData?.Term, requestData?.HoldData?.StartDate ?? DateTime.UtcNow,
								requestData?.HoldData?.EndDate ?? DateTime.UtcNow );
		}

		private bool DeleteHold( VaultRequestData requestData )
		{
			this._vaultService.DeleteHold( requestData?.MatterId, requestData?.HoldData?.HoldId );
			return true;
		}

		#endregion
	}
}
