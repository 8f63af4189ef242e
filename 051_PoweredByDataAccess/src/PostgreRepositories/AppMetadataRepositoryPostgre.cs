/*
 * Stores, removes and reads app metadata keyed by its type through three database functions called
 * by name with the base class helpers. Every call passes the type as its short value.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using PoweredBy.DataAccess.Models.AppMetadata;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
	public class AppMetadataRepositoryPostgre : BaseQueryRepositoryPostgre, IAppMetadataRepository
	{
		/// <summary>
		/// These names and the p_ parameter names below must match the database functions exactly.
		/// </summary>
		private const string INSERT_APP_METADATA_FUNC = "InsertAppMetadata";
		private const string DELETE_APP_METADATA_BY_TYPE_FUNC = "DeleteAppMetadataByType";
		private const string GET_APP_METADATA_BY_TYPE_FUNC = "GetAppMetadataByType";

		public AppMetadataRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter)
		{
		}

		public void Insert(AppMetadataEntry entry)
		{
			this.ExecuteFunction(
				INSERT_APP_METADATA_FUNC,
				new
				{
					p_Type = (short)entry.Type,
					p_Data = entry.Data,
					p_Added = DateTime.UtcNow
                }
            );
		}

		public void DeleteByType(AppMetadataType appMetadataType)
		{
			this.ExecuteFunction(
				DELETE_APP_METADATA_BY_TYPE_FUNC,
				new
				{
					p_Type = (short)appMetadataType
				}
			);
		}

		public AppMetadataEntry GetByType(AppMetadataType appMetadataType)
		{
			return this.ExecuteSingleFunctionInternal<AppMetadataEntry>(
				GET_APP_METADATA_BY_TYPE_FUNC,
				new
				{
					p_Type = (short)appMetadataType
				}
			);
		}
	}
}
