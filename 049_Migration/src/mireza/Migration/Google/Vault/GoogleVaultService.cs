/*
 * Wraps the Google Vault v1 client for one account. The constructor builds the client through
 * GoogleServiceFactory from the configuration, the email and the export flag. Each public method
 * validates its arguments, builds the API request body and runs it through ExecuteWithRetry with
 * the shared configuration. Except in TestConnection, failures are logged and rethrown, so callers
 * see the original exception. Export creation also derives the query, the name and the format
 * options from a VaultExportSearchQuery.
 */
using System;
using System.Collections.Generic;
using System.Net;
using mireza.Common;
using mireza.Migration.Core;
using GoogleClient = Google.Apis.Vault.v1;
using VaultData = Google.Apis.Vault.v1.Data;

namespace mireza.Migration.Google.Vault
{
	public class GoogleVaultService : IGoogleVaultService
	{
		private static readonly NLog.Logger logger = NLog.LogManager.GetLogger( "VaultService" );

		private readonly GoogleClient.VaultService _vaultService;

		private readonly Configuration _configuration;

		public GoogleVaultService( Configuration configuration, string email, bool isExport )
		{
			ThrowIf.Argument.IsNull( configuration, "configuration" );
			ThrowIf.Argument.IsEmpty( email, "email" );

			this._configuration = configuration;
			GoogleServiceFactory googleServiceFactory = new GoogleServiceFactory( configuration );
			this._vaultService = googleServiceFactory.Vault( email, isExport );
		}

		#region IGoogleVaultService members

		/// <summary>
		/// Succeeds only if the client can list matters. The response is discarded, and any error
		/// propagates from ExecuteWithRetry uncaught.
		/// </summary>
		public void TestConnection()
		{
			VaultData.ListMattersResponse response = this._vaultService.Matters.List().ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null );
		}

		public VaultData.Matter CreateMatter( string name, string description )
		{
			ThrowIf.Argument.IsEmpty( name, "name" );
			ThrowIf.Argument.IsEmpty( description, "clientUserEmail" );

			// Both name and description must be non-empty. The request manager fills the
			// description with the serialized export query.
			VaultData.Matter body = new VaultData.Matter
			{
				Name = name,
				Description = description
			};

			try
			{
				return this._vaultService.Matters.Create( body ).ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null );

            }
			catch( Exception ex )
			{
				logger.Warn( "failed to create matter '{0}': {1}", name, ex );
				throw;
			}
		}

		public VaultData.Matter GetMatter( string matterId )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );

			try
			{
				return this._vaultService.Matters.Get( matterId ).ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null );
			}
			catch( Exception ex )
			{
				logger.Warn( "failed to get matter '{0}': {1}", matterId, ex );
				throw;
			}
		}

		public VaultData.Matter CloseMatter( string matterId )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );

			try
			{
				// The close call yields a CloseMatterResponse, and only its Matter is returned.
				return this._vaultService.Matters.Close( new VaultData.CloseMatterRequest(), matterId ).ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null ).Matter;
			}
			catch( Exception ex )
			{
				logger.Warn( "failed to close matter '{0}': {1}", matterId, ex );
				throw;
			}
		}

		public VaultData.Matter DeleteMatter( string matterId )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );

			try
			{
				return this._vaultService.Matters.Delete( matterId ).ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null );
			}
			catch( Exception ex )
			{
				logger.Warn( "failed to delete matter '{0}': {1}", matterId, ex );
				throw;
			}
		}

		/// <summary>
		/// Places one account's mail under a hold, limited by the start and end range and the
		/// optional search terms. The term argument is not validated and may be empty.
		/// </summary>
		public VaultData.Hold CreateMailHold( string matterId, string account, string name, string corpus, string term, DateTime startDate, DateTime endDate )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );
			ThrowIf.Argument.IsEmpty( account, "account" );
			ThrowIf.Argument.IsEmpty( name, "name" );
			ThrowIf.Argument.IsEmpty( corpus, "corpus" );

			VaultData.HeldMailQuery heldMailQuery = new VaultData.HeldMailQuery
			{
                StartTimeDateTimeOffset = new DateTimeOffset? ( startDate ),
                EndTimeDateTimeOffset = new DateTimeOffset? ( endDate ),
				Terms = term
			};

			VaultData.Hold hold = new VaultData.Hold
			{
				Corpus = corpus,
				Accounts = new List<VaultData.HeldAccount>()
				{
					new VaultData.HeldAccount() { AccountId = account }
				},
				Query = new VaultData.CorpusQuery()
				{
					MailQuery = heldMailQuery
				},
				Name = name
			};

			try
			{
				return this._vaultService.Matters.Holds.Create( hold, matterId ).ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null );
			}
			catch( Exception ex )
			{
				logger.Warn( "failed to create new mail hold for matter '{0}': {1}", matterId, ex );
				throw;
			}
		}
		public void DeleteHold( string matterId, string holdId )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );
			ThrowIf.Argument.IsEmpty( holdId, "holdCreationResultId" );

			try
			{
				this._vaultService.Matters.Holds.Delete( matterId, holdId ).ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null );
			}
			catch( Exception ex )
			{
				logger.Warn( "failed to delete hold '{0}' for matter '{0}': {1}", matterId, holdId, ex );
				throw;
			}
		}

		public VaultData.Export GetExport( string matterId, string exportId )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );
			ThrowIf.Argument.IsEmpty( exportId, "exportId" );

			try
			{
				return this._vaultService.Matters.Exports.Get( matterId, exportId ).ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null );
			}
			catch( Exception ex )
			{
				logger.Warn( "failed to get export '{0}' for matter '{1}'!", matterId, exportId, ex );
				throw;
			}
		}

		/// <summary>
		/// Builds a single-account Vault query from the search query, adds corpus-specific search
		/// options, names the export and sets corpus-specific export options before creating it.
		/// Returns the new export's Id, or null if the create call returns no export.
		/// </summary>
		public string CreateExport( string matterId, VaultExportSearchQuery vaultExportSearchQuery )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );
			ThrowIf.Argument.IsNull( vaultExportSearchQuery, "vaultExportSearchQuery" );

			string exportId = null;

			try
			{
				VaultData.AccountInfo vaultAccountInfo = new VaultData.AccountInfo
				{
					Emails = new List<string>
					{
						vaultExportSearchQuery.Account
					}
				};

				VaultData.Query vaultQuery = new VaultData.Query
				{
					Corpus = vaultExportSearchQuery.Corpus,
					DataScope = vaultExportSearchQuery.DataScope,
					SearchMethod = vaultExportSearchQuery.SearchMethod,
					AccountInfo = vaultAccountInfo,
					Terms = vaultExportSearchQuery.SearchTerm,
					StartTimeDateTimeOffset = vaultExportSearchQuery.StartDate,
					EndTimeDateTimeOffset = vaultExportSearchQuery.EndDate
				};

				AddDriveOptionsToVaultQuery( vaultQuery );

				// Example: DataScope ALL_DATA, no EndDate, account A and term T give
				// WAC4WM_ALL_DATA_{start ticks}__A_T, with an empty segment where the end ticks
				// would go.
				string exportName = string.Format( "WAC4WM_{0}_{1}_{2}_{3}_{4}",
					vaultExportSearchQuery.DataScope,
					vaultExportSearchQuery.StartDate.Ticks,
					(vaultExportSearchQuery.EndDate != null ? vaultExportSearchQuery.EndDate.Value.Ticks.ToString() : string.Empty),
					vaultExportSearchQuery.Account,
					vaultExportSearchQuery.SearchTerm
				);

				VaultData.Export exportData = new VaultData.Export
				{
					MatterId = matterId,
					Name = exportName,
					Query = vaultQuery,
					ExportOptions = SetExportOptions( vaultExportSearchQuery )
				};

				// Unlike the other calls, this one passes BadRequest in the status list and
				// ReturnBehaviour.Throw, instead of null and ReturnBehaviour.Default.
				VaultData.Export exportResult = this._vaultService.Matters.Exports.Create( exportData, matterId )
											.ExecuteWithRetry( this._configuration, new List<HttpStatusCode> { HttpStatusCode.BadRequest }, ReturnBehaviour.Throw, null );

				if( exportResult != null )
				{
					exportId = exportResult.Id;
				}
			}
			catch( Exception ex )
			{
				logger.Error( "failed to create export for matter '{0}'!", matterId, ex );
				throw;
			}

			return exportId;
		}

		#endregion

		/// <summary>
		/// Only MAIL and DRIVE get search options. Mail searches include drafts, drive searches get
		/// default DriveOptions, and any other corpus is left without options.
		/// </summary>
		private void AddDriveOptionsToVaultQuery( VaultData.Query vaultQuery )
		{
			switch( vaultQuery.Corpus )
			{
				case "MAIL":
					vaultQuery.MailOptions = new VaultData.MailOptions
					{
						ExcludeDrafts = false
					};
					break;

				case "DRIVE":
					vaultQuery.DriveOptions = new VaultData.DriveOptions();
					break;
			}
		}

		/// <summary>
		/// MAIL exports are produced as mbox, with confidential-mode content shown and the newer
		/// export flag set. DRIVE exports include access information, and any other corpus gets
		/// empty ExportOptions.
		/// </summary>
		private VaultData.ExportOptions SetExportOptions( VaultExportSearchQuery vaultExportSearchQuery )
		{
			string corpus = vaultExportSearchQuery.Corpus;

			if( corpus == "MAIL" )
			{
				return new VaultData.ExportOptions
				{
					MailOptions = new VaultData.MailExportOptions
					{
						ExportFormat = "mbox",
						ShowConfidentialModeContent = true,
						UseNewExport = true
					}
				};
			}
			if( corpus == "DRIVE" )
			{
				return new VaultData.ExportOptions
				{
					DriveOptions = new VaultData.DriveExportOptions
					{
						IncludeAccessInfo = true
					}
				};
			}

			return new VaultData.ExportOptions();
		}

		/// <summary>
		/// Deletes one export of a matter and, like the other wrappers, logs and rethrows on
		/// failure.
		/// </summary>
		public void DeleteExport( string matterId, string exportId )
		{
			ThrowIf.Argument.IsEmpty( matterId, "matterId" );
			ThrowIf.Argument.IsEmpty( exportId, "exportId" );

			try
			{
				this._vaultService.Matters.Exports.Delete( matterId, exportId ).ExecuteWithRetry( this._configuration, null, ReturnBehaviour.Default, null );
			}
			catch( Exception ex )
			{
				logger.Warn( "failed to get export '{0}' for matter '{1}'!", matterId, exportId, ex );
				throw;
			}
		}
	}
}
