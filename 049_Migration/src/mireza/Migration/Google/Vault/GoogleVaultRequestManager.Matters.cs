using mireza.Migration.Core;
using Google.Apis.Vault.v1.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.Vault
{
	/// <summary>
	/// Creating a matter with its export, and reading a matter back: each Vault call runs through
	/// ExecuteRequest, so it holds the semaphore of its request type.
	/// </summary>
	public partial class GoogleVaultRequestManager
	{
		/// <summary>
		/// Creates the matter (named by identifier, the query as its description), stores it in the
		/// database so that DeleteExistingMattersAndExportsForUser finds it on the next run, then
		/// creates the export; the export id is kept as the Id of the query in the matter's Exports.
		/// Returns null when no matter was created.
		/// </summary>
		private InternalMatter CreateMatterAndExport( string identifier, VaultExportSearchQuery exportQuery )
		{
			var requestData = new VaultRequestData { UserIdentifier = identifier, ExportQuery = exportQuery };

			Matter matter = this.ExecuteRequest( VaultRequestType.CreateMatter, this.CreateMatter, requestData );
			if( matter == null || string.IsNullOrEmpty( matter.MatterId ) )
			{
				logger.Warn( "no matter was created for '{0}'", identifier );
				return null;
			}

			requestData.MatterId = matter.MatterId;
			var internalMatter = new InternalMatter( this._configuration, this._importUserId )
			{
				Id = matter.MatterId,
				MatterId = matter.MatterId,
				Name = matter.Name ?? identifier,
				Description = matter.Description,
				DateCreated = DateTime.UtcNow,
				Exports = new List<VaultExportSearchQuery>()
			};
			this._dbAccess.SaveMatter( internalMatter );

			string exportId = this.ExecuteRequest( VaultRequestType.CreateExport, this.CreateExport, requestData );
			if( !string.IsNullOrEmpty( exportId ) )
			{
				exportQuery.Id = exportId;
				internalMatter.Exports.Add( exportQuery );
				this._dbAccess.SaveMatter( internalMatter );
			}

			return internalMatter;
		}

		private Matter GetMatter( string matterId )
		{
			return this._vaultService.GetMatter( matterId );
		}
	}

	/// <summary>
	/// The export of a matter made by GoogleVaultRequestManager.CreateMatter.
	/// </summary>
	public static class InternalMatterExtensions
	{
		/// <summary>Id of the matter's latest export, or null when it has none.</summary>
		public static string GetExportId( this InternalMatter matter )
		{
			return matter?.Exports?.LastOrDefault( e => !string.IsNullOrEmpty( e.Id ) )?.Id;
		}
	}
}
